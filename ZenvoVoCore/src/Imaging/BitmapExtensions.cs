using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ZenvoVo.Imaging;

/// <summary>
/// Conversions between bitmaps and the printer's logo format.
/// </summary>
public static class BitmapExtensions
{
    /// <summary>Width of a logo row in dots.</summary>
    public const int LogoWidth = 384;

    /// <summary>
    /// Packs the bitmap into the printer's 1-bit logo buffer: 48 bytes (384 dots) a row, rows top
    /// to bottom, the leftmost dot in the most significant bit, 1 for a dark dot. Dots past 384
    /// are cut; a narrower bitmap leaves the rest of the row white.
    /// </summary>
    public static byte[] ToLogoBuffer(this Bitmap bitmap)
    {
        int[] pixels = ReadArgb(bitmap);
        int width = bitmap.Width;
        var buffer = new byte[LogoWidth / 8 * bitmap.Height];
        for (int y = 0; y < bitmap.Height; y++)
        {
            for (int x = 0; x < width && x < LogoWidth; x++)
            {
                if (IsDark(pixels[y * width + x]))
                {
                    buffer[y * (LogoWidth / 8) + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }
        }

        return buffer;
    }

    /// <summary>Gets the pixels as 32-bit ARGB values, row by row.</summary>
    internal static int[] ReadArgb(Bitmap bitmap)
    {
        using (var argb = bitmap.PixelFormat == PixelFormat.Format32bppArgb ? null : new Bitmap(bitmap))
        {
            Bitmap source = argb ?? bitmap;
            var data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new int[source.Width * source.Height];
                for (int y = 0; y < source.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * source.Width, source.Width);
                }

                return pixels;
            }
            finally
            {
                source.UnlockBits(data);
            }
        }
    }

    /// <summary>Writes 32-bit ARGB pixels (row by row) into a 32-bit ARGB bitmap.</summary>
    internal static void WriteArgb(Bitmap bitmap, int[] pixels)
    {
        var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        try
        {
            for (int y = 0; y < bitmap.Height; y++)
            {
                Marshal.Copy(pixels, y * bitmap.Width, data.Scan0 + y * data.Stride, bitmap.Width);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    /// <summary>Gets the brightness (0 to 255) of an ARGB pixel; transparent counts as white.</summary>
    internal static double Luminance(int argb)
    {
        var c = Color.FromArgb(argb);
        return c.A < 128 ? 255 : 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;
    }

    private static bool IsDark(int argb) => Luminance(argb) < 128;
}
