/*
 * Loads the JSON .phg settings and the legacy .g58 and .pts layouts, and turns the layouts into
 * gaming tickets through GamingTicketBuilder.FromSettingsFile. Legacy files are written as a
 * header of values followed by Body, which gives three tickets of ten lines each. The tests cover
 * loading, refusal on a wrong line count, and save-then-load. The logo tests cover scaling to 384
 * dots, dithering, inversion, and how ToLogoBuffer packs dots into 48-byte rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Imaging;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Configuration;
using ZenvoVo.Phoenix.GamingTicket;

namespace ZenvoVo.Tests.Phoenix;

/// <summary>
/// The configuration files: .phg (JSON, as the layout editor saves it) and the legacy .g58 and .pts
/// layout files read into ticket models.
/// </summary>
public class ConfigFileTests
{
    private static string Write(string name, IEnumerable<string> lines)
    {
        // A GUID name keeps files from separate tests and runs apart, and the name argument
        // supplies the extension.
        string path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}{name}");
        File.WriteAllLines(path, lines);
        return path;
    }

    private static IEnumerable<string> Block(Func<int, string> line, int count) => Enumerable.Range(0, count).Select(line);

    /// <summary>Ten text lines and ten (size, height, type) triples per ticket.</summary>
    private static IEnumerable<string> Body() =>
        Block(i => $"T{i / 10} L{i % 10}", 30).Concat(Block(i => (i % 3 == 0 ? i / 3 % 3 : i % 3 == 1 ? 1 : 0).ToString(), 90));

    [Fact]
    public void Phg_SavedAsTheEditorDoes_LoadsWithTicketsLogosAndOptions()
    {
        // The logo is scaled and thresholded before saving, so its base64 form must load back to
        // the same dot buffer.
        var logo = new BasePrintLogo(BinaryFile.From(Png(40, 20)), 384, 341);
        logo.ApplyDithering(DitherAlgorithms.Threshold, 127);
        var phg = new PHG
        {
            BaudRate = BaudRates.B19200,
            SerialParity = Parities.Even,
            SentryDigits = 4,
            TwentyFourHourClock = true,
            EscapePosConfiguration = new EscPosOptions(false, true, false),
            SentryPayoutConfiguration = new SentryPayoutConfig(true, false, 1, 0, "TOTAL"),
            MultilineParsingConfig = new MultilineParsingConfig(true, "PAY", "DUP1"),
        };
        phg.Tickets.Add(new GamingTicketBuilder(GamingTicketTypes.Note).SetDecimalPlace(1)
            .SetLineInfo(new[] { new GamingTicketLine(1, "HELLO") { FontSize = GamingFontSizes.Large } }).Build());
        // The other two logo slots are empty strings, and on load an empty one gives a null
        // bitmap.
        phg.Logos.AddRange(new[] { logo.AsBase64String(), string.Empty, string.Empty });
        phg.SourceLogos.AddRange(new[] { "a.bmp", "", "" });
        string path = Write(".phg", new[] { JsonConvert.SerializeObject(phg) });

        var back = PHG.Load(path);

        Assert.Equal((BaudRates.B19200, Parities.Even, 4, true), (back.BaudRate, back.SerialParity, back.SentryDigits, back.TwentyFourHourClock));
        Assert.Equal(new EscPosOptions(false, true, false), back.EscapePosConfiguration);
        Assert.Equal(phg.SentryPayoutConfiguration.ToString(), back.SentryPayoutConfiguration.ToString());
        Assert.Equal(phg.MultilineParsingConfig.Serialize(), back.MultilineParsingConfig.Serialize());
        Assert.Equal(phg.Tickets[0].Serialize(), back.Tickets[0].Serialize());
        Assert.Equal(phg.Tickets[0].Lines[0].Serialize(), back.Tickets[0].Lines[0].Serialize());
        Assert.Equal(logo.ImageData.ToLogoBuffer(), back.Bitmaps[0].ImageData.ToLogoBuffer());
        Assert.Null(back.Bitmaps[1]);
    }

    [Fact]
    public void Phg_Unreadable_GivesTheDefaults()
    {
        // Broken JSON does not throw. The loader falls back to defaults of 9600 baud, six sentry
        // digits and no tickets.
        var back = PHG.Load(Write(".phg", new[] { "{ not json" }));

        Assert.Equal((BaudRates.B9600, 6, 0), (back.BaudRate, back.SentryDigits, back.Tickets.Count));
    }

    [Fact]
    public void G58_BuildsTheThreeTicketModels()
    {
        var header = new[] { "1", "5", "100", "1", "2", "1", "0", "1", "1", "l1.bmp", "l2.bmp", "l3.bmp" };
        var file = new G58();

        // Twelve header lines plus Body's 120 give the 132 lines of a well-formed .g58.
        Assert.Equal(ReturnCode.Success, file.Load(Write(".g58", header.Concat(Body()))));
        var tickets = GamingTicketBuilder.FromSettingsFile(file);

        // Tickets come back in Coin, Note, Payout order, with the enabled flags, multipliers,
        // symbol and decimals taken from the header values.
        Assert.Equal(new List<GamingTicketTypes> { GamingTicketTypes.Coin, GamingTicketTypes.Note, GamingTicketTypes.Payout }, tickets.Select(t => t.TicketType).ToList());
        Assert.Equal(new[] { true, false, true }, tickets.Select(t => t.Enabled));
        Assert.Equal(new ushort[] { 5, 100, 1 }, tickets.Select(t => t.CurrencyMultiplier));
        Assert.All(tickets, t => Assert.Equal(('$', 2), (t.CurrencySymbol, t.DecimalPlace)));
        var line = tickets[1].Lines[3];
        Assert.Equal(("T1 L3", GamingFontSizes.Medium, GamingFontHeights.Double, GamingTicketLineTypes.Text), (line.Content, line.FontSize, line.FontHeight, line.LineType));
        Assert.Equal(new byte[] { 1, 3, 24 }, line.Serialize().Take(3));
        // Logo paths count from 1, so 2 gives the second name.
        Assert.Equal("l2.bmp", file.GetLogoPath(2));
    }

    [Fact]
    public void Pts_HasASymbolAndDecimalsPerTicket()
    {
        var header = new[] { "1", "36", "163", "8364", "1", "1", "1", "2", "0", "1", "1", "1", "1", "", "", "" };
        var file = new PTS();

        Assert.Equal(ReturnCode.Success, file.Load(Write(".pts", header.Concat(Body()))));
        var tickets = GamingTicketBuilder.FromSettingsFile(file);

        Assert.Equal(new[] { '$', '£', '€' }, tickets.Select(t => t.CurrencySymbol));
        Assert.Equal(new byte[] { 2, 0, 1 }, tickets.Select(t => t.DecimalPlace));
        Assert.Equal("T2 L9", tickets[2].Lines[9].Content);
    }

    [Theory]
    [InlineData(".g58", 131)]
    [InlineData(".pts", 132)]
    public void LegacyLayout_WithTheWrongNumberOfLines_IsRefused(string extension, int count)
    {
        // Both types are ISettingsFile, so one load call covers both formats.
        ISettingsFile file = extension == ".g58" ? new G58() : new PTS();

        // 131 lines is one short of the .g58 above and 132 is four short of the .pts. Either way
        // loading fails and no lines are kept.
        Assert.Equal(ReturnCode.SettingsFileReadFail, file.Load(Write(extension, Block(i => "1", count))));
        Assert.Equal(0, file.GetLineCount(GamingTicketTypes.Coin));
    }

    [Fact]
    public void Logo_ScaledToThePrinterWidth_DitheredAndInverted()
    {
        var logo = new BasePrintLogo(BinaryFile.From(Png(40, 20)), 384, 341);

        // The 40 by 20 image keeps its 2:1 shape when scaled to 384 wide, which gives 192 rows.
        Assert.Equal((384, 192), (logo.ImageData.Width, logo.ImageData.Height));
        logo.ApplyDithering(DitherAlgorithms.FloydSteinberg, 127);
        byte[] dots = logo.ImageData.ToLogoBuffer();
        logo.ApplyColorInversion();

        // At one bit per dot, a 384-dot row packs into 48 bytes.
        Assert.Equal(48 * 192, dots.Length);
        // The black left half sets every bit at the start of each row, and the white right half
        // leaves the bits clear at the end.
        Assert.Equal(0xFF, dots[0]);
        Assert.Equal(0x00, dots[47]);
        Assert.Equal(dots.Select(b => (byte)~b), logo.ImageData.ToLogoBuffer());
    }

    [Fact]
    public void ToLogoBuffer_PacksDarkDotsMostSignificantBitFirst_48BytesARow()
    {
        using (var bitmap = new Bitmap(10, 2))
        {
            bitmap.SetPixel(0, 0, Color.Black);
            bitmap.SetPixel(9, 0, Color.FromArgb(40, 40, 40));
            bitmap.SetPixel(1, 1, Color.White);
            bitmap.SetPixel(2, 1, Color.Black);

            // Even a 10-dot-wide image fills whole 48-byte rows, and pixels never set stay
            // transparent and come out light.
            byte[] buffer = bitmap.ToLogoBuffer();

            Assert.Equal(96, buffer.Length);
            // Dot 0 sets the top bit of byte 0, and dot 9, a dark grey, sets 0x40 in byte 1 (9 / 8
            // = 1, bit 9 % 8 = 1 from the top).
            Assert.Equal(new byte[] { 0x80, 0x40 }, buffer.Take(2));
            // The second row starts at byte 48, where white dot 1 stays clear and black dot 2
            // gives 0x20.
            Assert.Equal(new byte[] { 0x20, 0x00 }, buffer.Skip(48).Take(2));
        }
    }

    /// <summary>A PNG whose left half is black and right half white.</summary>
    private static byte[] Png(int width, int height)
    {
        using (var bitmap = new Bitmap(width, height))
        using (var g = Graphics.FromImage(bitmap))
        using (var stream = new MemoryStream())
        {
            g.Clear(Color.White);
            g.FillRectangle(Brushes.Black, 0, 0, width / 2, height);
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            return stream.ToArray();
        }
    }

    [Theory]
    [InlineData(".g58", "1,5,100,1,2,1,0,1,1,l1.bmp,l2.bmp,l3.bmp")]
    [InlineData(".pts", "1,36,163,8364,1,1,1,2,0,1,1,0,1,,,")]
    public void LegacyLayout_SavedThenLoadedAgain_KeepsTheTickets(string extension, string header)
    {
        // A PTS can be held in a G58 variable, so PTS derives from G58.
        G58 file = extension == ".g58" ? new G58() : new PTS();
        file.Load(Write(extension, header.Split(',').Concat(Body())));
        var before = GamingTicketBuilder.FromSettingsFile(file);
        // The save target is an empty file at a new path, so the reload cannot read the original
        // file.
        string path = Write(extension, new string[0]);

        Assert.Equal(ReturnCode.Success, file.Save(path));
        Assert.Equal(ReturnCode.Success, file.Load(path));
        var after = GamingTicketBuilder.FromSettingsFile(file);

        Assert.Equal(10, file.GetLineCount(GamingTicketTypes.Note));
        Assert.Equal(before.Select(t => t.Serialize()), after.Select(t => t.Serialize()));
        Assert.Equal(before.SelectMany(t => t.Lines.Select(l => l.Content)), after.SelectMany(t => t.Lines.Select(l => l.Content)));
    }

    [Fact]
    public void FromSettingsFile_GivesEachTicketItsOwnNumberOfLines()
    {
        var file = new G58();
        var format = Tuple.Create(GamingFontSizes.Small, GamingFontHeights.Normal, GamingTicketLineTypes.Text);
        foreach (var (type, count) in new[] { (GamingTicketTypes.Coin, 2), (GamingTicketTypes.Note, 3), (GamingTicketTypes.Payout, 1) })
        {
            // Each ticket gets a different line count with matching format triples, which shows
            // that the counts are kept per ticket.
            file.SetLineContents(Block(i => $"L{i}", count), type);
            file.SetLineContentParameters(Enumerable.Repeat(format, count), type);
        }

        Assert.Equal(new[] { 2, 3, 1 }, GamingTicketBuilder.FromSettingsFile(file).Select(t => t.Lines.Count));
    }
}
