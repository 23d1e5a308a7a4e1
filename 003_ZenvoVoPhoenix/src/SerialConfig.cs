/*
 * Holds a serial port's baud rate and parity and converts them to and from a 2-byte block, with
 * the baud code first and the parity code second.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix
{
    public class SerialConfig : IParseable
    {
        public BaudRates BaudRate { get; set; }

        public Parities Parity { get; set; }

        /// <summary>
        /// Each enum is written as its numeric value cast to a byte, so the output matches the
        /// codes Parse accepts only where those values equal the codes.
        /// </summary>
        public byte[] Serialize() => new byte[] { (byte)BaudRate, (byte)Parity };
    }

    public class PhoenixSerialConfigParser : BaseModelParser<SerialConfig>
    {
        public override SerialConfig Parse(byte[] data)
        {
            if (data == null || data.Length != 2)
            {
                return null; // invalid
            }

            var serialConfig = new SerialConfig();
            // Baud codes 0 to 5 map in rising order from 1200 to 38400. Any other byte makes the
            // whole parse return null.
            switch (data[0])
            {
                case 0:
                    serialConfig.BaudRate = BaudRates.B1200;
                    break;
                case 1:
                    serialConfig.BaudRate = BaudRates.B2400;
                    break;
                case 2:
                    serialConfig.BaudRate = BaudRates.B4800;
                    break;
                case 3:
                    serialConfig.BaudRate = BaudRates.B9600;
                    break;
                case 4:
                    serialConfig.BaudRate = BaudRates.B19200;
                    break;
                case 5:
                    serialConfig.BaudRate = BaudRates.B38400;
                    break;
                default:
                    return null; // invalid
            }

            // Parity codes are 0 for none, 1 for even and 2 for odd; any other value also returns
            // null.
            switch (data[1])
            {
                case 0:
                    serialConfig.Parity = Parities.None;
                    break;
                case 1:
                    serialConfig.Parity = Parities.Even;
                    break;
                case 2:
                    serialConfig.Parity = Parities.Odd;
                    break;
                default:
                    return null; // invalid
            }

            return serialConfig;
        }
    }
}
