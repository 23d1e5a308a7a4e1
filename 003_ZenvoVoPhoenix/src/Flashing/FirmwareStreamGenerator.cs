using System.IO;
using System.Linq;
using System.Text;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using ZenvoVo.Core.Utilities;
using ZenvoVo.Phoenix.Internal;

namespace ZenvoVo.Phoenix.Flashing
{
    /// <summary>
    /// Turns firmware files into the packet lists the streamers send. The file formats are not
    /// documented in this code, so this is the plainest reading its callers allow:
    /// <list type="bullet">
    /// <item>A legacy file is the image itself, ending in its two-byte model trailer (read by
    /// PhoenixFlasher). The whole file is sent in 128-byte blocks, each as the packet
    /// [0xF1][24-bit big-endian offset][block].</item>
    /// <item>A PTIX file starts with the ASCII bytes "PTIX"; the rest is the image for the
    /// bootloader, sent in blocks the same way. EEPROM values to keep follow as one last packet
    /// [0xF2][six security number bytes][serial number in ASCII].</item>
    /// </list>
    /// </summary>
    internal static class FirmwareStreamGenerator
    {
        private const int BlockSize = 128;
        private const byte WriteBlock = 0xF1;
        private const byte WriteEeprom = 0xF2;
        private static readonly byte[] PtixMagic = Encoding.ASCII.GetBytes("PTIX");

        /// <summary>Packets of a legacy firmware file.</summary>
        public static LinkedArrayList LegacyPhoenix(BinaryFile firmware) => LegacyPhoenix(firmware.GetData());

        /// <summary>Packets of a legacy firmware image.</summary>
        public static LinkedArrayList LegacyPhoenix(byte[] image)
        {
            var list = new LinkedArrayList();
            int offset = 0;
            foreach (byte[] block in image.Split(BlockSize))
            {
                list.Add(new byte[] { WriteBlock, (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset }.Concat(block));
                offset += block.Length;
            }

            return list;
        }

        /// <summary>
        /// Packets of the bootloader image embedded in this library.
        /// </summary>
        /// <exception cref="FileNotFoundException">The image is not embedded.</exception>
        public static LinkedArrayList TrueBootloader()
        {
            byte[] image = ResourceLoader.GetResource(ResourceLoader.PhoenixBootloader);
            if (image.Length == 0)
            {
                throw new FileNotFoundException("The bootloader image is not embedded in this library.", ResourceLoader.PhoenixBootloader);
            }

            return LegacyPhoenix(image);
        }

        /// <summary>
        /// Packets of a PTIX file for the bootloader, or null when the file is not PTIX.
        /// </summary>
        public static LinkedArrayList PTIXBootloaderPhoenix(BinaryFile file, StaticEepromValues? eepromValues)
        {
            byte[] data = file?.GetData();
            if (data == null || data.Length <= PtixMagic.Length || !data.Take(PtixMagic.Length).SequenceEqual(PtixMagic))
            {
                return null;
            }

            var list = LegacyPhoenix(data.Slice(PtixMagic.Length, 0));
            if (eepromValues.HasValue)
            {
                byte[] security = eepromValues.Value.SecurityNumber?.Bytes ?? new byte[6];
                byte[] serial = (eepromValues.Value.SerialNumber ?? string.Empty).ToByteArray(ByteConversionTypes.ASCII);
                list.Add(new[] { WriteEeprom }.Concat(security).Concat(serial));
            }

            return list;
        }
    }
}
