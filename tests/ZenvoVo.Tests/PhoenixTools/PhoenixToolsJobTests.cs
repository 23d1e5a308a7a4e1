using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PhoenixTools;
using PhoenixTools.ViewModels;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Imaging;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Configuration;
using ZenvoVo.Tests.Printer;

namespace ZenvoVo.Tests.PhoenixTools;

/// <summary>
/// The program's jobs whose logic lives in 004 classes that need no WPF type at run time
/// (discovery, the configuration comparison, the Sentry view model), and the .phg path the save
/// and load menu items take, run against the stand-in printer.
/// </summary>
[Collection("Printer")]
public class PhoenixToolsJobTests
{
    /// <summary>The rows ConfigurationLoaderModal compares, file value against printer value.</summary>
    private static readonly string[] ComparedRows =
    [
        "BaudRate", "SerialParity", "DoubleHeightEnabled", "WhiteSpaceTruncation", "BluebirdMode", "TwentyFourHourClock",
        "SentryCustomParsing", "SentryCaseSensitive", "SentryKeyword", "SentrySkip", "SentryLineNumber", "SentryDigits",
        "PreParsingEnabled", "DuplicateKeyword1", "DuplicateKeyword2", "DuplicateKeyword3", "DuplicateKeyword4",
        "HidePreParsingKeyIctFirstLine", "MinuteResolutionTimestampEnabled",
    ];

    private readonly PrinterFixture _fx;

    public PhoenixToolsJobTests(PrinterFixture fx) => _fx = fx;

    private PhoenixPrinter Connect() => new PhoenixPrinter(_fx.Port, 19200);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Discover_ConnectsToThePrinter_OrStaysDisconnectedWithNone(bool printerPresent)
    {
        _fx.Device().Silent = !printerPresent;

        var agent = new ExclusiveDiscovery();
        var done = new TaskCompletionSource<bool>();
        agent.OnProcessCompleted += (s, e) => done.TrySetResult(true);
        try
        {
            agent.Discover();
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(60000)));

            Assert.Equal(printerPresent ? ConnectionStates.Connected : ConnectionStates.Disconnected, agent.ConnectionState);
            Assert.Equal(printerPresent ? _fx.Port : null, agent.CurrentPort is "" ? null : agent.CurrentPort);
            Assert.Equal(printerPresent, agent.Printer?.LastQuerySummary.Summary.Contains("SEN2") ?? false);
        }
        finally
        {
            agent.Printer?.Dispose();
        }
    }

    [Fact]
    public async Task ConfigurationWrappers_OfPrinterAndPhg_DifferOnlyWhereTheFileDiffers()
    {
        _fx.Device();
        using var printer = Connect();
        var payout = new SentryPayoutConfig(true, false, 2, 0, "TOTAL");
        var multiline = new MultilineParsingConfig(true, "PAY", "COPY", "DUP2", "DUP3", "DUP4");
        Assert.Equal(ReturnCode.OK, printer.SetSentryPayoutConfig(payout));
        Assert.Equal(ReturnCode.OK, printer.SetSentryConfig2(multiline));
        Assert.Equal(ReturnCode.OK, printer.SetSentryConfig2Dupes(multiline));
        Assert.Equal(ReturnCode.OK, await printer.SetMinuteResolutionTimestampEnabledAsync(true));
        Assert.Equal(ReturnCode.OK, await printer.SetGlobalDoubleHeightEnabledAsync(true));
        Assert.Equal(ReturnCode.OK, await printer.SetNumberOfSentryDigitsAsync(4));
        var serial = await printer.GetSerialConfigAsync();

        // The file the printer config and Sentry screens save for this printer, with Bluebird on.
        var phg = new PHG
        {
            BaudRate = serial.BaudRate,
            SerialParity = serial.Parity,
            DoubleHeightEnabled = true,
            BluebirdMode = true,
            SentryDigits = 4,
            MinuteResolutionTimestampEnabled = true,
            SentryPayoutConfiguration = payout,
            MultilineParsingConfig = multiline,
        };
        string path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.phg");
        File.WriteAllText(path, JsonConvert.SerializeObject(phg));

        var fromFile = ConfigurationWrapper.Create(PHG.Load(path));
        var fromPrinter = await ConfigurationWrapper.Create(printer);

        string Row(ConfigurationWrapper w, string name) => (string)typeof(ConfigurationWrapper).GetProperty(name).GetValue(w);
        var differing = ComparedRows.Where(r => Row(fromFile, r) != Row(fromPrinter, r)
            && !(string.IsNullOrEmpty(Row(fromFile, r)) && string.IsNullOrEmpty(Row(fromPrinter, r))));
        // SEN2 firmware has no pre-keyword option, so the printer side of that row reads "Not Supported".
        Assert.Equal(new[] { "BluebirdMode", "HidePreParsingKeyIctFirstLine" }, differing);
        Assert.Equal(("Enabled", "Enabled", "TOTAL", "DUP4"), (fromPrinter.MinuteResolutionTimestampEnabled, fromPrinter.PreParsingEnabled, fromPrinter.SentryKeyword, fromPrinter.DuplicateKeyword4));
    }

    [Fact]
    public async Task SentryScreen_RefreshThenApply_WritesBackThePrintersPreParsingKeyword()
    {
        var device = _fx.Device();
        using var printer = Connect();
        Assert.Equal(ReturnCode.OK, printer.SetSentryConfig2(new MultilineParsingConfig(true, "PAY", "COPY")));
        byte[] stored = device.Settings[0x7F00 | 0x26];
        var viewModel = new SentryScreenViewModel();

        await viewModel.UpdateMultilineConfiguration(printer.GetSentryConfig2());
        await Task.Delay(500); // a keyword suggestion started by the load has failed by now (no network)
        device.Settings[0x7F00 | 0x26] = new byte[33];
        Assert.Equal(ReturnCode.OK, printer.SetSentryConfig2(viewModel.GetMultilineConfiguration()));

        Assert.Equal(stored, device.Settings[0x7F00 | 0x26]);
    }

    [Fact]
    public void LogoEditor_LoadThenUpdateAtAnotherLevel_GivesAnotherLogo()
    {
        string source = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.png");
        using (var gradient = new Bitmap(256, 8))
        {
            for (int x = 0; x < 256; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    gradient.SetPixel(x, y, Color.FromArgb(x, x, x));
                }
            }

            gradient.Save(source);
        }

        byte[] loaded = File.ReadAllBytes(source);
        global::PhoenixTools.Properties.Settings.Default.LAST_LOGO_1 = Path.ChangeExtension(source, ".bmp");
        var viewModel = new LogoEditorViewModel { Index = 1 };

        viewModel.LoadImage(source);
        byte[] first = viewModel.Logo.ImageData.ToLogoBuffer();
        viewModel.Level = 30;
        viewModel.UpdateLogoByTag();

        Assert.NotEqual(first, viewModel.Logo.ImageData.ToLogoBuffer());
        Assert.Equal(loaded, File.ReadAllBytes(source));
        Assert.True(File.Exists(viewModel.LogoPath));
    }

    [Theory]
    [InlineData(false, false, 0, 0, null)]
    [InlineData(true, true, 3, 0, "Cash")]
    [InlineData(true, false, 0, 7, null)]
    public async Task SentryScreen_RefreshThenApply_WritesBackThePrintersPayoutConfig(bool custom, bool caseSensitive, byte skip, byte line, string keyword)
    {
        var device = _fx.Device();
        using var printer = Connect();
        Assert.Equal(ReturnCode.OK, printer.SetSentryPayoutConfig(new SentryPayoutConfig(custom, caseSensitive, skip, line, keyword)));
        byte[] stored = device.Settings[0x7F00 | 0x22];
        var viewModel = new SentryScreenViewModel();

        viewModel.UpdateConfiguration(printer.GetSentryPayoutConfig());
        device.Settings[0x7F00 | 0x22] = new byte[19];
        Assert.Equal(ReturnCode.OK, printer.SetSentryPayoutConfig(viewModel.GetConfiguration()));

        Assert.Equal(stored, device.Settings[0x7F00 | 0x22]);
        Assert.Equal(custom ? (skip > 0 ? SentryParsingMode.Skip : SentryParsingMode.Exact) : SentryParsingMode.Standard, viewModel.Mode);
    }

    [Fact]
    public async Task Home_ReportsNotCalibrated_UntilThePaperSensorIsCalibrated()
    {
        _fx.Device();
        using var printer = Connect();
        Assert.True(PhoenixBugMap.SupportCalCheck(await printer.GetRevlevAsync()));

        Assert.Equal(ReturnCode.RETURN_CODE_CALIBRATION_ERROR, await printer.GetPrinterCalibratedAsync());
        Assert.Equal(ReturnCode.OK, printer.CalibratePaperLowSensor());
        Assert.Equal(ReturnCode.OK, await printer.GetPrinterCalibratedAsync());
    }

    [Fact]
    public void LogoEditor_LoadOfAFileThatIsNoImage_LeavesTheLastLogoUnwritten()
    {
        string source = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.png");
        File.WriteAllText(source, "not an image");
        global::PhoenixTools.Properties.Settings.Default.LAST_LOGO_1 = Path.ChangeExtension(source, ".bmp");
        var viewModel = new LogoEditorViewModel { Index = 1 };

        viewModel.LoadImage(source);

        Assert.Null(viewModel.Logo);
        Assert.False(File.Exists(viewModel.LogoPath));
    }

    [Fact]
    public void SentryScreen_PreParsingKeywordCleared_GivesNoMultilineOrDupeWordsConfig()
    {
        var viewModel = new SentryScreenViewModel { PreParsingKeyword = "PAY", IsPreParsingEnabled = true };
        viewModel.PreParsingKeyword = string.Empty;

        Assert.Null(viewModel.GetMultilineConfiguration());
        Assert.Null(viewModel.GetDupeWordsConfig());
    }
}
