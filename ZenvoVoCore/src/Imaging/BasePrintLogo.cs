using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Imaging;

/// <summary>
/// A logo prepared for the printer: scaled to the logo width, then reduced to black and white
/// dots (<see cref="ApplyDithering"/>) and optionally inverted.
/// </summary>
public class BasePrintLogo
{
    /// <summary>
    /// Reads the image in <paramref name="file"/> and scales it, keeping its proportions, to fit
    /// <paramref name="width"/> by <paramref name="maxHeight"/>. The result is exactly
    /// <paramref name="width"/> wide (centred on white) and as high as the scaled image.
    /// </summary>
    public BasePrintLogo(BinaryFile file, int width, int maxHeight)
    {
        using (var stream = new MemoryStream(file.GetData()))
        using (var source = Image.FromStream(stream))
        {
            double scale = Math.Min((double)width / source.Width, (double)maxHeight / source.Height);
            int w = Math.Max(1, (int)(source.Width * scale));
            int h = Math.Max(1, (int)(source.Height * scale));
            ImageData = new Bitmap(width, h, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(ImageData))
            {
                graphics.Clear(Color.White);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(source, (width - w) / 2, 0, w, h);
            }
        }
    }

    private BasePrintLogo(Bitmap bitmap)
    {
        ImageData = bitmap;
    }

    /// <summary>Gets the logo image (32-bit ARGB).</summary>
    public Bitmap ImageData { get; }

    /// <summary>
    /// Reduces the image to black and white: pixels darker than <paramref name="level"/> become
    /// black, either one by one or with the error spread to the neighbours.
    /// </summary>
    public void ApplyDithering(DitherAlgorithms algorithm, byte level)
    {
        int[] pixels = BitmapExtensions.ReadArgb(ImageData);
        int width = ImageData.Width;
        var lum = new double[pixels.Length];
        for (int i = 0; i < pixels.Length; i++)
        {
            lum[i] = BitmapExtensions.Luminance(pixels[i]);
        }

        for (int i = 0; i < pixels.Length; i++)
        {
            bool black = lum[i] < level;
            pixels[i] = black ? Color.Black.ToArgb() : Color.White.ToArgb();
            if (algorithm != DitherAlgorithms.FloydSteinberg)
            {
                continue;
            }

            double error = lum[i] - (black ? 0 : 255);
            int x = i % width;
            Spread(lum, i + 1, x + 1 < width, error * 7 / 16);
            Spread(lum, i + width - 1, x > 0, error * 3 / 16);
            Spread(lum, i + width, true, error * 5 / 16);
            Spread(lum, i + width + 1, x + 1 < width, error / 16);
        }

        BitmapExtensions.WriteArgb(ImageData, pixels);
    }

    /// <summary>Inverts the colour of every pixel (black dots become white and the other way round).</summary>
    public void ApplyColorInversion()
    {
        int[] pixels = BitmapExtensions.ReadArgb(ImageData);
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] ^= 0x00FFFFFF;
        }

        BitmapExtensions.WriteArgb(ImageData, pixels);
    }

    /// <summary>Writes the logo as a BMP file.</summary>
    public void Save(string path) => ImageData.Save(path, ImageFormat.Bmp);

    /// <summary>Gets the logo as Base64 text of its BMP file.</summary>
    public string AsBase64String()
    {
        using (var stream = new MemoryStream())
        {
            ImageData.Save(stream, ImageFormat.Bmp);
            return Convert.ToBase64String(stream.ToArray());
        }
    }

    /// <summary>Reads a logo written by <see cref="AsBase64String"/>; empty text gives null.</summary>
    public static BasePrintLogo NewFromBase64String(string base64)
    {
        if (string.IsNullOrEmpty(base64))
        {
            return null;
        }

        using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
        using (var image = Image.FromStream(stream))
        {
            return new BasePrintLogo(new Bitmap(image));
        }
    }

    private static void Spread(double[] lum, int index, bool inRow, double error)
    {
        if (inRow && index < lum.Length)
        {
            lum[index] += error;
        }
    }
}
