using System;
using System.Linq;
using System.Text;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Core;

/// <summary>
/// Conversions between bytes and text (hex, decimal, BCD, ASCII).
/// </summary>
public static partial class Extensions
{
    /// <summary>Writes each byte as two uppercase hex digits, joined by <paramref name="delimiter"/>.</summary>
    public static string ByteArrayToHexString(this byte[] bytes, string delimiter = "") =>
        string.Join(delimiter, bytes.Select(b => b.ToString("X2")));

    /// <summary>Writes the decimal value of each byte, joined by <paramref name="delimiter"/>.</summary>
    public static string ByteArrayToDecString(this byte[] bytes, string delimiter = "") =>
        string.Join(delimiter, bytes.Select(b => b.ToString()));

    /// <summary>Writes each byte as its two BCD digits (0x24 gives "24"), joined by <paramref name="delimiter"/>.</summary>
    public static string ByteArrayToBCDString(this byte[] bytes, string delimiter = "") =>
        string.Join(delimiter, bytes.Select(b => $"{b >> 4}{b & 0x0F}"));

    /// <summary>Writes each byte as one character, joined by <paramref name="delimiter"/>.</summary>
    public static string ByteArrayToASCIIString(this byte[] bytes, string delimiter = "") =>
        string.Join(delimiter, bytes.Select(b => ((char)b).ToString()));

    /// <summary>Decodes the bytes as ASCII text.</summary>
    public static string GetString(this byte[] bytes) => Encoding.ASCII.GetString(bytes);

    /// <summary>Keeps only the printable ASCII characters (space to '~') of the bytes.</summary>
    public static string GetPrintableString(this byte[] bytes) =>
        new string(bytes.Where(b => b >= 0x20 && b < 0x7F).Select(b => (char)b).ToArray());

    /// <summary>
    /// Converts text to bytes: ASCII characters, or hex digit pairs (spaces, commas, dashes and
    /// colons between them are skipped).
    /// </summary>
    public static byte[] ToByteArray(this string str, ByteConversionTypes type = ByteConversionTypes.ASCII)
    {
        switch (type)
        {
            case ByteConversionTypes.ASCII:
            case ByteConversionTypes.Ascii:
                return Encoding.ASCII.GetBytes(str);
            case ByteConversionTypes.Hex:
                var hex = new string(str.Where(c => !" ,-:".Contains(c)).ToArray());
                var bytes = new byte[hex.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
                }
                return bytes;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>Encodes the last two decimal digits of <paramref name="value"/> as one BCD byte (24 gives 0x24).</summary>
    public static char ToLsbBCD(this int value) => (char)((value / 10 % 10) << 4 | value % 10);

    /// <summary>Decodes one BCD byte (0x24 gives 24).</summary>
    public static int FromLsbBCD(this char value) => (value >> 4 & 0x0F) * 10 + (value & 0x0F);
}
