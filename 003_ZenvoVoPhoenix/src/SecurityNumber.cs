using System.Collections.Generic;
using System.Linq;
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// Container for security number bytes and an adjusted string value.
    /// The security number can usually be represented as an int (prefixed 0),
    /// but in certain cases, it cannot and a hex ASCII string is provided.
    /// </summary>
    public class SecurityNumber
    {
        public SecurityNumber(byte[] bytes, string adjustedString)
        {
            Bytes = bytes;
            AdjustedString = adjustedString;
        }

        /// <summary>
        /// Create SecurityNumber object from a byte array,
        /// applying required logic to format the AdjustedString.
        /// </summary>
        /// <param name="bytes">Source byte array</param>
        /// <returns>SecurityNumber object</returns>
        public static SecurityNumber FromBytes(byte[] bytes)
        {
            // Any length but six gives null Bytes and a null AdjustedString.
            if (bytes == null || bytes.Length != 6)
            {
                return new SecurityNumber(null, null); // invalid
            }

            // first, see if we can parse it as a string
            bool allUnprintable = bytes.All(b => b <= 0x1F || b >= 0x7F); // 0 - 31 and 127, DEL (max given 8-bit)
            if (allUnprintable)
            {
                string adjustedString = GenerateAdjustedString(bytes);

                return new SecurityNumber(bytes, adjustedString);
            }

            var parser = ParserFactory.Instance.Create<PacketedString>();
            string s = parser.Parse(bytes).Value;
            // An empty parse result is treated as invalid, as is a wrong length.
            if (string.IsNullOrEmpty(s))
            {
                return new SecurityNumber(null, null); // invalid
            }

            // Text is kept only when it is all digits and as long as the byte count, e.g. "012345"
            // from six bytes. Anything else falls back to hex.
            if (s.All(char.IsDigit) && s.Length == bytes.Length)
            {
                // NOTE: the bytes returned ARE authoritative, but the string is not guaranteed.
                // We currently decode all values using the loosest terms, but if new printers are seen to return the
                // sec-num in a better format, we may change it
                return new SecurityNumber(bytes, s);
            }

            string adjustedStr = GenerateAdjustedString(bytes);
            return new SecurityNumber(bytes, adjustedStr);
        }

        /// <summary>
        /// Two upper-case hex digits per byte, so six bytes always give 12 characters, e.g. {0x01,
        /// 0xAB, ...} gives "01AB...".
        /// </summary>
        private static string GenerateAdjustedString(byte[] bytes)
        {
            // if we cannot convert it, present it as hex "as-is" (some earlier firmware has these weird bytes, e.g., DAPM course in 1242)
            return string.Join("", bytes.Select(c => string.Format("{0:X2}", (int)c)));
        }

        /// <summary>
        /// Source bytes
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// Generated adjusted string. May be null; may not be a complete
        /// representation of the SecurityNumber's value, as in the case
        /// where all six bytes are 0x30 ('0').
        /// </summary>
        public string AdjustedString { get; }

        public override string ToString()
        {
            string b = "";
            // With null Bytes the hex part prints empty.
            if (Bytes != null)
            {
                IEnumerable<string> s = Bytes.Select(c => string.Format("{0:X2}", (int)c));

                b = string.Join("", s);
            }

            return $"Bytes={b}, AdjustedString={AdjustedString}";
        }
    }
}
