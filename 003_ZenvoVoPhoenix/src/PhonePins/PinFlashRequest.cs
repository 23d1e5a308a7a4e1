/*
 * Carries an approval flag and a serial number for a pin flash request. It serializes them as one
 * flag byte, 0xAA when approved and 0x00 otherwise, followed by the ASCII serial number.
 */
using System.IO;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Phoenix.PhonePins
{
    internal class PinFlashRequest : IParseable
    {
        public PinFlashRequest(bool approved, string serialNumber)
        {
            Approved = approved;
            SerialNumber = serialNumber;
        }

        public bool Approved { get; }

        public string SerialNumber { get; }

        public byte[] Serialize() =>
            new byte[] { (byte)(Approved ? 0xAA : 0x00) }.Concat(SerialNumber.ToByteArray(ByteConversionTypes.ASCII));
    }

    internal class PinFlashRequestParser : BaseModelParser<PinFlashRequest>
    {
        public override PinFlashRequest Parse(byte[] data)
        {
            // Only a 7-byte block is accepted, so a serial number must be six ASCII characters to
            // parse back after Serialize.
            if (data == null || data.Length != 7)
            {
                return null;
            }

            using (var ms = new MemoryStream(data))
            {
                using (var br = new BinaryReader(ms))
                {
                    // Any flag value other than 0xAA reads as not approved.
                    bool approved = br.ReadByte() == 0xAA;
                    byte[] snBytes = br.ReadBytes(6);
                    string serialNumber = snBytes.ByteArrayToASCIIString(string.Empty);

                    return new PinFlashRequest(approved, serialNumber);
                }
            }
        }
    }
}
