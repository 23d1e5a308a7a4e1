/*
 * Exercises PhoenixPrinter's command methods against the device that PrinterFixture provides. Each
 * test configures that device through _fx.Device(...), opens a printer on the fixture's port at
 * 19200 baud, and issues commands. It then checks both the returned codes and the state the device
 * recorded, such as Commands, Jobs, TicketHeaders and Settings. Set-then-get pairs prove that
 * values round-trip through the device. Firmware strings passed to Device pick versions that do or
 * do not support a feature. The shared "Printer" collection keeps these tests from running
 * alongside the transfer tests, which use the same fixture port.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.IO;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.GamingTicket;

namespace ZenvoVo.Tests.Printer;

/// <summary>
/// The printer jobs of the program, run through PhoenixPrinter over the serial port path against the
/// stand-in printer.
/// </summary>
[Collection("Printer")]
public class PrinterJobTests
{
    /// <summary>
    /// Injected by xUnit through the "Printer" collection. Every test sets up the device first and
    /// only then connects, so the printer meets the configuration that test chose.
    /// </summary>
    private readonly PrinterFixture _fx;

    public PrinterJobTests(PrinterFixture fx) => _fx = fx;

    /// <summary>
    /// A new printer for each call. Each test holds it in a using declaration, so the port is
    /// released when the test ends.
    /// </summary>
    private PhoenixPrinter Connect() => new PhoenixPrinter(_fx.Port, 19200);

    [Fact]
    public async Task ReadFirmwareInfo_ReportsModelRevisionSerialNumbersErrorsAndDipSwitches()
    {
        var device = _fx.Device(model: (byte)PhoenixModels.Universal);
        // 0x05 and 0x02 are expected back unchanged as the enum casts below. No fatal errors are
        // set, so FatalErrors must read as zero.
        device.DipSwitches = 0x05;
        device.NonFatalErrors = 0x02;
        using var printer = Connect();

        var info = await printer.ReadFirmwareInfoAsync();

        Assert.True(info.IsValid);
        Assert.Equal(PhoenixModels.Universal, info.Model);
        // Only the model was configured, so the revision 1.22, the "SEN2" summary text and the
        // serial and security numbers are the values the fixture's device reports by default.
        Assert.Equal((1, 22), (info.RevLev.Major, info.RevLev.Minor));
        Assert.Contains("SEN2", info.Summary);
        Assert.Equal("A1B2C3", info.SerialNumber);
        Assert.Equal("012345", info.SecurityNumber.AdjustedString);
        Assert.Equal((DipSwitches)0x05, info.DipSwitchState);
        Assert.Equal((NonFatalErrors)0x02, info.NonFatalErrors);
        Assert.Equal((FatalErrors)0, info.FatalErrors);
    }

    [Fact]
    public async Task WriteRtc_ThenReadRtc_GivesTheClockBack()
    {
        // A firmware string is given here so that the clock commands are supported. With the
        // default firmware, ReadRTCAsync returns DateTime.MinValue, as the test further down
        // shows.
        _fx.Device("1.20PHXFW1243-BASE-001.20");
        using var printer = Connect();
        // Whole seconds only, so exact equality with the value read back is expected.
        var time = new DateTime(2024, 5, 6, 9, 41, 12);

        Assert.Equal(ReturnCode.OK, await printer.WriteRTCAsync(time));

        Assert.Equal(time, await printer.ReadRTCAsync());
    }

    [Fact]
    public async Task SerialConfig_SetThenGet_RoundTrips()
    {
        _fx.Device();
        using var printer = Connect();

        Assert.Equal(ReturnCode.OK, await printer.SetSerialConfigAsync(new SerialConfig { BaudRate = BaudRates.B9600, Parity = Parities.Even }));

        var read = await printer.GetSerialConfigAsync();
        Assert.Equal((BaudRates.B9600, Parities.Even), (read.BaudRate, read.Parity));
    }

    [Theory]
    [InlineData(true)]
    public async Task PrinterConfigOptions_SetThenGet_RoundTrip(bool on)
    {
        _fx.Device();
        using var printer = Connect();
        // Most getters answer with a ReturnCode rather than a bool: Enabled for true and
        // BooleanFalse for false.
        ReturnCode Flag(bool value) => value ? ReturnCode.Enabled : ReturnCode.BooleanFalse;

        Assert.Equal(ReturnCode.OK, await printer.SetGlobalDoubleHeightEnabledAsync(on));
        Assert.Equal(ReturnCode.OK, await printer.EnableWhitespaceTruncationAsync(on));
        Assert.Equal(ReturnCode.OK, await printer.SetBluebirdModeEnabledAsync(on));
        // 8 digits when on, 4 when off. The getter below must return the same count.
        Assert.Equal(ReturnCode.OK, await printer.SetNumberOfSentryDigitsAsync(on ? 8 : 4));
        Assert.Equal(ReturnCode.OK, await printer.SetTwentyFourHourClockAsync(on));
        Assert.Equal(ReturnCode.OK, await printer.SetMinuteResolutionTimestampEnabledAsync(on));
        Assert.Equal(ReturnCode.OK, await printer.SetQuadavikSNLockedAsync(on));
        // autocut on, line feeds ignored when on, carriage returns ignored when off
        Assert.Equal(ReturnCode.OK, await printer.SetFullEscPosOptionsAsync(new EscPosOptions(on, on, !on)));

        Assert.Equal(Flag(on), await printer.GetGlobalDoubleHeightEnabledAsync());
        Assert.Equal(Flag(on), await printer.GetWhitespaceTruncationEnabledAsync());
        Assert.Equal(Flag(on), await printer.BluebirdModeEnabledAsync());
        Assert.Equal(on ? 8 : 4, await printer.GetNumberOfSentryDigitsAsync());
        // This getter returns a plain bool, so it is compared with on directly.
        Assert.Equal(on, await printer.GetTwentyFourHourClockAsync());
        Assert.Equal(Flag(on), await printer.GetMinuteResolutionTimestampEnabledAsync());
        Assert.Equal(Flag(on), await printer.GetQuadavikSNLockedAsync());
        Assert.Equal(Flag(on), await printer.GetAutocutIsEnabledAsync());
        // The options set above ignore line feeds when on, so "honored" reads as the inverse,
        // Flag(!on). Carriage returns follow on, because they were set to be ignored only when
        // off.
        Assert.Equal(Flag(!on), await printer.GetLineFeedHonoredAsync());
        Assert.Equal(Flag(on), await printer.GetCarriageReturnHonoredAsync());
    }

    /// <summary>
    /// Uses the synchronous variants of the sentry configuration calls.
    /// </summary>
    [Fact]
    public void SentryConfigs_SetThenGet_RoundTrip()
    {
        _fx.Device();
        using var printer = Connect();
        var payout = new SentryPayoutConfig(true, true, 2, 0, "CashOut");
        var multi = new MultilineParsingConfig(true, "TOTAL", "DUP1", "DUP2", "DUP3", "DUP4");

        Assert.Equal(ReturnCode.OK, printer.SetSentryPayoutConfig(payout));
        Assert.Equal(ReturnCode.OK, printer.SetSentryConfig2(multi));
        Assert.Equal(ReturnCode.OK, printer.SetSentryConfig2Dupes(multi));

        // The payout config is compared through its ToString text rather than field by field.
        Assert.Equal(payout.ToString(), printer.GetSentryPayoutConfig().ToString());
        var read = printer.GetSentryConfig2();
        Assert.Equal((true, "TOTAL", "DUP1", "DUP2", "DUP4"), (read.PreParsingEnabled, read.PreParsingKey, read.DuplicateKey1, read.DuplicateKey2, read.DuplicateKey4));
    }

    [Fact]
    public async Task PreSentryKeyword_SetThenGet_OnU33()
    {
        // The U33 firmware string is what enables the pre-keyword commands for this device.
        _fx.Device("1.00PHXFW1258-U33-001.00");
        using var printer = Connect();

        Assert.Equal(ReturnCode.OK, await printer.SetQuadavikPreKeywordEnabledAsync(true));

        Assert.True(await printer.GetQuadavikPreKeywordEnabledAsync());
    }

    [Fact]
    public async Task IncrementalPayoutLimit_SetThenGet_OnU31()
    {
        // The U31 firmware string enables the incremental payout limit. Round-trip: 123456 set,
        // 123456 read.
        _fx.Device("1.00PHXFW1258-U31-001.00");
        using var printer = Connect();

        Assert.Equal(ReturnCode.OK, await printer.SetIncrementPayoutLimitAsync(123456));

        Assert.Equal(123456, await printer.GetIncrementalPayoutLimitAsync());
    }

    [Fact]
    public async Task FeatureTheFirmwareLacks_ReturnsWithoutSending()
    {
        var device = _fx.Device();
        using var printer = Connect();

        // With the default firmware, both calls stop before sending. The setter returns
        // FeatureNotSupportForVersion and the clock read returns DateTime.MinValue.
        Assert.Equal(ReturnCode.FeatureNotSupportForVersion, await printer.SetIncrementPayoutLimitAsync(500));
        Assert.Equal(DateTime.MinValue, await printer.ReadRTCAsync());

        // Proves neither command code ever reached the device, not just that the calls failed.
        Assert.DoesNotContain(0x7F18, device.Commands);
        Assert.DoesNotContain('{', device.Commands);
    }

    [Fact]
    public async Task WriteTicketSetup_StandInHoldsTheSameLayout()
    {
        var device = _fx.Device();
        using var printer = Connect();
        // A payout ticket with two lines, the first in the large font.
        var ticket = new GamingTicketBuilder(GamingTicketTypes.Payout)
            .SetLineInfo(new[] { new GamingTicketLine(1, "CASH PAYOUT") { FontSize = GamingFontSizes.Large }, new GamingTicketLine(2, "THANK YOU") })
            .Build();

        Assert.Equal(ReturnCode.OK, await printer.WriteTicketSetupAsync(ticket));

        int type = (int)GamingTicketTypes.Payout;
        // The device stores the header under the ticket type's int value and the lines under
        // (type, line number). The header must equal the builder's Serialize output.
        Assert.Equal(ticket.Serialize(), device.TicketHeaders[type]);
        Assert.Equal("CASH PAYOUT", device.TicketLines[(type, 1)].Trim());
        Assert.Equal(16, device.TicketLines[(type, 1)].Length);
        Assert.Equal("THANK YOU", device.TicketLines[(type, 2)].Trim());
        // The last command the device saw is 'Y', the same final command checked after a bitmap
        // write.
        Assert.Equal('Y', device.Commands.Last());
    }

    [Fact]
    public async Task PrintJobs_ArePrintedInOrder()
    {
        var device = _fx.Device();
        using var printer = Connect();

        Assert.Equal(ReturnCode.OK, printer.TestPrintTicket(GamingTicketTypes.Note));
        Assert.Equal(ReturnCode.OK, printer.PrintTestPattern());
        Assert.Equal(ReturnCode.OK, printer.DoCutterTest(false));
        Assert.Equal(ReturnCode.OK, printer.PrintDailyReport());
        Assert.Equal(ReturnCode.OK, printer.PrintReport(GamingReport.Range(new DateTime(2024, 1, 2), new DateTime(2024, 12, 31))));
        Assert.Equal(ReturnCode.OK, await printer.ClearBooksDataAsync());

        // Jobs records each job in the order it was sent. The Note test ticket is logged as "test
        // ticket 2", and DoCutterTest(false) is logged as a partial cut.
        Assert.Equal(new[] { "test ticket 2", "test pattern", "partial cut", "daily report", "report 02 01 34 31 12 34", "clear books" }, device.Jobs);
    }

    [Fact]
    public async Task SetSecurityNumber_ThenRead_GivesTheNewNumber()
    {
        var device = _fx.Device();
        using var printer = Connect();

        // No number is passed, so the new security number comes from the printer side.
        Assert.Equal(ReturnCode.OK, printer.SetSecurityNumber());

        var read = await printer.ReadSecurityNumberAsync();
        // The bytes read back must match what the device stored under setting 'z' and must differ
        // from the default "012345".
        Assert.Equal(device.Settings['z'], read.Bytes);
        Assert.NotEqual(Encoding.ASCII.GetBytes("012345"), read.Bytes);
    }

    [Fact]
    public void SentryPairing_CheckThenClear()
    {
        _fx.Device();
        using var printer = Connect();

        // A fresh device reports paired. After clearing, it answers PhoenixNotPaired rather than
        // BooleanFalse.
        Assert.Equal(ReturnCode.BooleanTrue, printer.IsPairedToSentry());
        Assert.Equal(ReturnCode.OK, printer.ClearPairingCode());

        Assert.Equal(ReturnCode.PhoenixNotPaired, printer.IsPairedToSentry());
    }

    [Fact]
    public async Task BurnIn_EnableThenReadStateAndHours()
    {
        var device = _fx.Device();
        // 12 hours are preset on the device, so the hour read back below comes from this value,
        // not from elapsed time.
        device.BurnInHours = 12;
        using var printer = Connect();

        // Monitoring starts off; BooleanFalse turns to BooleanTrue only after the enable call.
        Assert.Equal(ReturnCode.BooleanFalse, await printer.IsBurnInEnabledAsync());
        Assert.Equal(ReturnCode.OK, await printer.EnableBurnInMonitoringAsync(true));

        Assert.Equal(ReturnCode.BooleanTrue, await printer.IsBurnInEnabledAsync());
        Assert.Equal(12, await printer.ReadBurnInTimeValueAsync());
    }

    [Fact]
    public async Task SetSerialNumber_ThenGet_GivesTheNewNumber()
    {
        _fx.Device();
        using var printer = Connect();

        Assert.Equal(ReturnCode.OK, await printer.SetSerialNumberAsync("PX123456"));

        Assert.Equal("PX123456", await printer.GetSerialNumberAsync());
    }

    [Fact]
    public async Task Reboot_ThenRecoverConnection_FailsOnlyWhenThePrinterIsSilent()
    {
        var device = _fx.Device();
        using var printer = Connect();

        Assert.Equal(ReturnCode.OK, await printer.RebootAsync());
        // The reboot command reaches the device exactly once.
        Assert.Equal(1, device.Reboots);
        Assert.Equal(ReturnCode.OK, await printer.RecoverConnectionAsync(3000));

        // Once the device stops answering, recovery must fail with ConnectionFailed instead of
        // hanging or reporting OK.
        device.Silent = true;
        Assert.Equal(ReturnCode.ConnectionFailed, await printer.RecoverConnectionAsync(1000));
    }

    [Fact]
    public void SilentPrinter_TimesOut_WithAnEmptyResultAndASerialError()
    {
        var device = _fx.Device();
        device.Silent = true;
        // Silent is set before connecting, so every request in this test goes unanswered.
        using var printer = Connect();
        IOErrorTypes? error = null;
        // Captures the last serial error type the printer raises.
        printer.OnSerialErrorEvent += (s, e) => error = e.ErrorType;

        // On timeout, the sync getter returns null and firmware info comes back invalid rather
        // than throwing.
        Assert.Null(printer.GetSerialConfig());
        Assert.False(printer.ReadFirmwareInfo().IsValid);

        // The timeouts must surface through OnSerialErrorEvent as ReadTimeout.
        Assert.Equal(IOErrorTypes.ReadTimeout, error);
    }
}
