/*
 * Two single-byte paper-sensor levels that serialize to a 2-byte array, NoPaper first, and parse
 * back from one.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix
{
    public struct PaperSensorLevels : IParseable
    {
        public byte NoPaper { get; set; }
        public byte LowPaper { get; set; }

        public byte[] Serialize()
        {
            return new byte[]
            {
                NoPaper,
                LowPaper
            };
        }
    }

    internal class PaperSensorLevelsParser : BaseModelParser<PaperSensorLevels>
    {
        public override PaperSensorLevels Parse(byte[] data)
        {
            // Any length other than two yields the default value, with both levels 0, rather than
            // null or an exception.
            if (data == null || data.Length != 2)
            {
                return default(PaperSensorLevels);
            }

            return new PaperSensorLevels
            {
                NoPaper = data[0],
                LowPaper = data[1],
            };
        }
    }
}
