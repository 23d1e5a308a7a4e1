namespace PhoenixTools
{
    using System.Linq;

    public static class HexEncoderHelper
    {
        /// <summary>
        /// Converts a character string to its ASCII codes respectively, so that the numeric character string can be converted to 
        /// hex according to the corresponding ASCII characters
        /// </summary>        
        /// <param name="asciiString">The ASCII string.</param>
        public static string AsciiDigitHelper(string asciiString)
        {
            // Null, empty and all-digit text come back unchanged; char.IsDigit also counts
            // non-ASCII Unicode digits.
            if (string.IsNullOrEmpty(asciiString) || asciiString.All(char.IsDigit))
            {
                return asciiString;
            }
            // "A1" gives "4131"; characters above 0xFF yield more than two hex digits.
            return string.Join("", asciiString.Select(c => string.Format("{0:X2}", (int)c)));
        }
    }
}
