using System;
using System.Linq;
using System.Text;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.GamingTicket;
using ZenvoVo.Phoenix.Internal;
using ZenvoVo.Phoenix.PhonePins;

namespace ZenvoVo.Tests.Phoenix;

/// <summary>
/// The printer's replies, as the serial layer hands them on (payload only), read by the parsers
/// that Library.Init registers.
/// </summary>
public class ReplyParserTests
{
    public ReplyParserTests() => Library.Init();

    private static T Parse<T>(params byte[] reply) => ParserFactory.Instance.Create<T>().Parse(reply);

    private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    [Fact]
    public void Revision_Of32Bytes_GivesNumbersModelAndFirmware()
    {
        var revlev = Parse<Revlev>(Ascii("1.22PHXFW1258-SEN2-001.22       "));

        Assert.Equal((1, 22, "PHX", "FW1258-SEN2-001.22"), (revlev.Major, revlev.Minor, revlev.Model, revlev.Firmware));
        Assert.Equal(Specials.SEN2, PhoenixBugMap.GetSpecial(revlev));
    }

    [Theory]
    [InlineData("1.22PHXFW1258-SEN2-001.22")]
    [InlineData("X.22PHXFW1258-SEN2-001.22       ")]
    public void Revision_Malformed_IsInvalid(string reply)
    {
        Assert.True(Parse<Revlev>(Ascii(reply)).IsInvalid);
        Assert.True(ParserFactory.Instance.Create<Revlev>().Parse((ZenvoVo.Core.Transport.IPacket)null).IsInvalid);
    }

    [Fact]
    public void StatusRegister_InvertsTheDipSwitchesAndKeepsTheErrorBits()
    {
        var state = Parse<StatusRegister>(0xFA, 0x01, 0x84, 0x19);

        Assert.Equal(DipSwitches.Dip1 | DipSwitches.Dip3, state.DipSwitchState);
        Assert.Equal(NonFatalErrors.Warning1, state.NonFatalError);
        Assert.Equal(FatalErrors.Fatal3 | FatalErrors.Fatal8, state.FatalError);
        Assert.Equal(ControlReg.FontB | ControlReg.Emphasis | ControlReg.DoubleHeight, state.EscPosReg);
        Assert.Null(Parse<StatusRegister>(0xFA, 0x01, 0x84));
    }

    [Fact]
    public void Rtc_ReadsBcd_AndRefusesImpossibleDates()
    {
        var rtc = Parse<PhoenixRTC>(0x01, 0x45, 0x30, 0x03, 0x29, 0x04, 0x02, 0x24);

        Assert.Equal(RTCFormat.PM, rtc.Format);
        Assert.Equal(new DateTime(2024, 2, 29, 15, 30, 45), rtc.ToDateTime());
        Assert.Equal(new DateTime(2024, 2, 29, 12, 0, 0), Parse<PhoenixRTC>(0x01, 0, 0, 0x12, 0x29, 0x04, 0x02, 0x24).ToDateTime());
        Assert.Equal(new DateTime(2024, 2, 29, 1, 0, 0), Parse<PhoenixRTC>(0x00, 0, 0, 0x13, 0x29, 0x04, 0x02, 0x24).ToDateTime());
        Assert.Equal(DateTime.MinValue, Parse<PhoenixRTC>(0x00, 0, 0, 0, 0x30, 0, 0x02, 0x24).ToDateTime());
        Assert.Null(Parse<PhoenixRTC>(0x00, 0x45));
    }

    [Theory]
    [InlineData(3, 1, BaudRates.B9600, Parities.Even)]
    [InlineData(5, 2, BaudRates.B38400, Parities.Odd)]
    [InlineData(6, 0, null, null)]
    [InlineData(0, 3, null, null)]
    public void SerialConfig_ReadsTheWireCodes_AndRefusesUnknownOnes(byte baud, byte parity, BaudRates? rate, Parities? expected)
    {
        var config = Parse<SerialConfig>(baud, parity);

        Assert.Equal(rate, config?.BaudRate);
        Assert.Equal(expected, config?.Parity);
        if (config != null)
        {
            Assert.Equal(new[] { baud, parity }, config.Serialize());
        }
    }

    [Fact]
    public void PaperSensorLevels_AreNoPaperThenLowPaper_ZeroWhenMalformed()
    {
        var levels = Parse<PaperSensorLevels>(0x10, 0x40);

        Assert.Equal((0x10, 0x40), (levels.NoPaper, levels.LowPaper));
        Assert.Equal(default(PaperSensorLevels), Parse<PaperSensorLevels>(0x10));
    }

    [Theory]
    [InlineData(new byte[] { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35 }, "012345")]
    [InlineData(new byte[] { 0x30, 0x31, 0x41, 0x33, 0x34, 0x35 }, "303141333435")]
    [InlineData(new byte[] { 0x30, 0x31 }, null)]
    public void SecurityNumber_IsDigitsOrElseHex(byte[] reply, string expected)
    {
        Assert.Equal(expected, SecurityNumber.FromBytes(reply).AdjustedString);
    }

    [Fact]
    public void PinCounts_AreThreeBigEndianWords_WithFfffMeaningNone()
    {
        var pins = Parse<Pins>(0xFF, 0xFF, 0x27, 0x10, 0x12, 0x34);

        Assert.Equal((0, 10000, 0x1234), (pins.Used, pins.Available, pins.Checksum));
        Assert.True(pins.Valid);
        Assert.Null(Parse<Pins>(0x00, 0x01, 0x27, 0x10, 0x12));
    }

    [Fact]
    public void SentryPayoutConfig_RoundTrips_AndAnInconsistentReplyThrows()
    {
        var config = new SentryPayoutConfig(true, false, 2, 0, "total");
        byte[] wire = config.Serialize();

        Assert.Equal(new byte[] { 0x01, 0, 2, (byte)'T', (byte)'O' }, wire.Take(5));
        Assert.Equal(19, wire.Length);
        Assert.Equal(config.ToString(), Parse<SentryPayoutConfig>(wire).ToString());
        Assert.Null(Parse<SentryPayoutConfig>(wire.Take(18).ToArray()));
        wire[0] = 0;
        Assert.Throws<ArgumentException>(() => Parse<SentryPayoutConfig>(wire));
    }

    [Fact]
    public void MultilineConfig_ReadsTheBaseBlock_AndTheDuplicateKeysWhenAppended()
    {
        var config = new MultilineParsingConfig(true, "PAY", "DUP1", "DUP2", null, "DUP4");
        byte[] baseBlock = config.Serialize();

        var short33 = Parse<MultilineParsingConfig>(baseBlock);
        var full = Parse<MultilineParsingConfig>(baseBlock.Concat(config.SerializeDupes()));

        Assert.Equal((true, "PAY", "DUP1", null), (short33.PreParsingEnabled, short33.PreParsingKey, short33.DuplicateKey1, short33.DuplicateKey2));
        Assert.Equal(("DUP2", "", "DUP4"), (full.DuplicateKey2, full.DuplicateKey3, full.DuplicateKey4));
        Assert.Null(Parse<MultilineParsingConfig>(baseBlock.Take(32).ToArray()));
    }

    [Fact]
    public void FirmwareInformation_KeepsOneFontBitAndTwoJustificationBits_AndListsTheErrors()
    {
        var info = new FirmwareInformation { CtrlReg = ControlReg.FontB | ControlReg.Underline, FatalErrors = FatalErrors.Fatal2, NonFatalErrors = NonFatalErrors.Warning1 | NonFatalErrors.Warning4 };

        info.ActiveFont = EscPosFonts.FontD;
        info.IsBoldEnabled = true;
        info.Justification = EscPosJustifications.Right;
        info.BuildErrorString();

        Assert.Equal(ControlReg.FontD | ControlReg.Underline | ControlReg.Emphasis, info.CtrlReg);
        Assert.Equal((EscPosFonts.FontD, EscPosJustifications.Right), (info.ActiveFont, info.Justification));
        Assert.Equal("Fatal error 2, Warning 1, Warning 4", info.ErrorString);
    }

    [Fact]
    public void FirmwareInformation_ToString_PutsEachFieldOnItsOwnLine()
    {
        var info = new FirmwareInformation { SerialNumber = "A1B2C3", Summary = "Phoenix SEN2" };

        var lines = info.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

        Assert.Contains("Serial#: A1B2C3", lines);
        Assert.Contains("Summary: Phoenix SEN2", lines);
        Assert.Contains("Bold: False", lines);
    }

    [Fact]
    public void TicketSetup_ReadsTheTypeAndTheEnabledBit()
    {
        var enabled = Parse<GamingTicketModel>(0x12, 0x00, 0x64, 2, (byte)'$', 10);
        var disabled = Parse<GamingTicketModel>(0x03, 0x00, 0x01, 2, (byte)'$', 10);

        Assert.Equal((GamingTicketTypes.Note, true, (ushort)100), (enabled.TicketType, enabled.Enabled, enabled.CurrencyMultiplier));
        Assert.Equal((GamingTicketTypes.Payout, false), (disabled.TicketType, disabled.Enabled));
    }

    [Fact]
    public void MultilineConfig_Disabled_StillRefusesAPreParseKeyLongerThanItsField()
    {
        Assert.Throws<ArgumentException>(() => new MultilineParsingConfig(false, "PREPARSEKEYWORD17", null));
        Assert.Equal((byte)'P', new MultilineParsingConfig(false, "PAY", null).Serialize()[1]);
    }
}
