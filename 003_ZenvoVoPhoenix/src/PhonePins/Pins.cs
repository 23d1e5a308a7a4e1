/*
 * Holds used and available pin counts plus a checksum. They are written and read as a 6-byte block
 * of three 16-bit fields, in the order used, available, checksum, high byte first when serialized.
 */
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix.PhonePins
{
    public class Pins : IParseable
    {
        public Pins(int used, int available, int checksum)
        {
            Used = used;
            Available = available;
            Checksum = checksum;
        }

        /// <summary>
        /// Valid is false when both counts are zero, and this includes counts read as 0xFFFF.
        /// </summary>
        public bool Valid => (Used + Available) > 0;

        public int Used { get; }

        public int Available { get; }

        public int Checksum { get; }

        public static Pins Invalid => new Pins(0, 0, 0);

        public byte[] Serialize()
        {
            // Only the low 16 bits of each value are written, so 70000 (0x11170) goes out as
            // 0x1170.
            return new byte[]
            {
                (byte)((Used >> 8) & 0xFF),
                (byte)(Used & 0xFF),
                (byte)((Available >> 8) & 0xFF),
                (byte)(Available & 0xFF),
                (byte)((Checksum >> 8) & 0xFF),
                (byte)(Checksum & 0xFF)
            };
        }
    }

    internal class PinParser : BaseModelParser<Pins>
    {
        public override Pins Parse(byte[] data)
        {
            if (data == null || data.Length != 6)
            {
                return null; // invalid
            }

            using (var ms = new MemoryStream(data))
            {
                using (var br = new BinaryReader(ms))
                {
                    int used = br.ReadUInt16Big();
                    int available = br.ReadUInt16Big();
                    int checksum = br.ReadUInt16Big();
                    // A raw 0xFFFF count becomes 0, but the checksum keeps 0xFFFF as read.
                    used = used == 0xFFFF ? 0 : used; // when there are 0 pins
                    available = available == 0xFFFF ? 0 : available; // when there are 0 pins
                    return new Pins(used, available, checksum);
                }
            }
        }
    }
}
