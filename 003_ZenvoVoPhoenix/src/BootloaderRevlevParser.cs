/*
 * Turns a two-byte bootloader revision reply into a major/minor BootloaderRevlev, by splitting one
 * integer into its hundreds and its remainder.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix
{
    public class BootloaderRevlev : Revlev
    {
        public BootloaderRevlev(int major, int minor) : base(major, minor)
        {
        }
    }

    internal class BootloaderRevlevParser : BaseModelParser<BootloaderRevlev>
    {
        public override BootloaderRevlev Parse(byte[] data)
        {
            // Null input, or any length other than two, returns version 0.0 rather than throwing.
            if (data == null || data.Length != 2)
            {
                return new BootloaderRevlev(0, 0);
            }

            // The two bytes, taken through BigEndianToInt, split on 100; for example 312 gives
            // major 3 and minor 12.
            int n = data.BigEndianToInt();
            int quotient = n / 100;
            int remainder = n % 100;
            return new BootloaderRevlev(quotient, remainder);
        }
    }
}
