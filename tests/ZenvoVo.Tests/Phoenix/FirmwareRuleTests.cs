using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Flashing;
using ZenvoVo.Phoenix.GamingTicket;

namespace ZenvoVo.Tests.Phoenix;

/// <summary>
/// Revision order, the firmware variant found in the revision text, the feature tables of
/// PhoenixBugMap and the flashing decisions that need no printer.
/// </summary>
public class FirmwareRuleTests
{
    private static Revlev Rev(int major, int minor, string firmware) => new Revlev(major, minor, "PHX", firmware);

    [Fact]
    public void Revlev_ComparesByMajorThenMinor_AndZeroIsInvalid()
    {
        Assert.True(new Revlev(1, 9) < new Revlev(1, 10));
        Assert.True(new Revlev(2, 0) > new Revlev(1, 99));
        Assert.True(Rev(1, 14, "FW-SEN2") == new Revlev(1, 14));
        Assert.True(Revlev.Invalid <= new Revlev(0, 1));
        Assert.True(new Revlev().IsInvalid);
        Assert.Equal(string.Empty, Revlev.Invalid.ToString());
        Assert.Equal("1.05 PHX FW-U23", Rev(1, 5, "FW-U23").ToString());
    }

    [Theory]
    [InlineData("FW1258-SEN2-001.22", Specials.SEN2)]
    [InlineData("FW1258-SEN2-U33", Specials.U33)]
    [InlineData("FW1242", Specials.Base)]
    public void GetSpecial_FindsTheVariantName_SEN2GivingWayToALaterOne(string firmware, Specials expected)
    {
        Assert.Equal(expected, PhoenixBugMap.GetSpecial(Rev(1, 0, firmware)));
    }

    [Theory]
    [InlineData("SEN2", 1, 8, true)]
    [InlineData("SEN2", 1, 7, false)]
    [InlineData("U33", 1, 0, true)]
    [InlineData("U23", 9, 0, false)]
    public void BluebirdMode_NeedsAListedVariantAtItsMinimum(string variant, int major, int minor, bool expected)
    {
        Assert.Equal(expected, PhoenixBugMap.SupportsBluebirdMode(Rev(major, minor, "FW-" + variant)));
    }

    [Theory]
    [InlineData("Base", 1, 17, true)]
    [InlineData("Base", 1, 16, false)]
    [InlineData("S25", 1, 0, true)]
    [InlineData("SEN2", 1, 22, false)]
    public void RtcRead_NeedsTheRtcFixLevel(string variant, int major, int minor, bool expected)
    {
        Assert.Equal(expected, PhoenixBugMap.SupportsRTCRead(Rev(major, minor, variant == "Base" ? "FW1242" : "FW-" + variant)));
    }

    [Theory]
    [InlineData("U34", 1, 3, true)]
    [InlineData("U34", 1, 2, false)]
    [InlineData("S16", 1, 20, true)]
    [InlineData("S16", 1, 19, false)]
    public void CalibrationCheck_U34HasItsOwnMinimum_OthersNeed120(string variant, int major, int minor, bool expected)
    {
        Assert.Equal(expected, PhoenixBugMap.SupportCalCheck(Rev(major, minor, "FW-" + variant)));
    }

    [Theory]
    [InlineData(GamingTicketTypes.Coin, PhoenixModels.Pin, "FW-PIN", false)]
    [InlineData(GamingTicketTypes.Payout, PhoenixModels.Pin, "FW-PIN", true)]
    [InlineData(GamingTicketTypes.Note, PhoenixModels.TI_1246_OEM, "FW-S16", false)]
    [InlineData(GamingTicketTypes.Note, PhoenixModels.TI_1246_OEM, "FW-U23", true)]
    public void Layouts_AreWithheldByModelOrVariant(GamingTicketTypes type, PhoenixModels model, string firmware, bool expected)
    {
        Assert.Equal(expected, PhoenixBugMap.SupportsLayout(type, model, Rev(1, 30, firmware)));
    }

    [Fact]
    public void FlashBlocker_RefusesOnlyTheListedFileOnU23AndSen2_AndAnUnreadableOne()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[] { 1, 2, 3 });

        Assert.True(FlashBlocker.CanFlash(Rev(1, 20, "FW-U23"), path));
        Assert.False(FlashBlocker.CanFlash(Rev(1, 20, "FW-SEN2"), path + ".missing"));
        Assert.True(FlashBlocker.CanFlash(Rev(1, 20, "FW-S16"), path + ".missing"));
    }

    [Theory]
    [InlineData(PhoenixModels.Unknown, ReturnCode.NoResponse)]
    [InlineData(PhoenixModels.Sentry, ReturnCode.Incompatible)]
    [InlineData(PhoenixModels.Pin, ReturnCode.Incompatible)]
    public void Flasher_RefusesBeforeSending_UnknownOrSentryUnitsAndBaseToUniversal(PhoenixModels model, ReturnCode expected)
    {
        var flasher = new PhoenixFlasher(model, new DefaultBootloaderProvider())
        {
            Monitor = new DevNullMonitor(),
            FileToFlash = BinaryFile.From("PTIX".ToByteArray().Concat(new byte[300])),
        };

        Assert.Equal(expected, flasher.Update());
    }

    [Fact]
    public void StreamGenerator_AddressesLegacyBlocks_AndReadsPtixWithTheEepromValues()
    {
        byte[] image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

        var legacy = FirmwareStreamGenerator.LegacyPhoenix(image);
        var ptix = FirmwareStreamGenerator.PTIXBootloaderPhoenix(BinaryFile.From("PTIX".ToByteArray().Concat(image)),
            new StaticEepromValues { SerialNumber = "SN1", SecurityNumber = SecurityNumber.FromBytes("012345".ToByteArray()) });

        Assert.Equal(3, legacy.Count);
        Assert.Equal(new byte[] { 0xF1, 0, 1, 0, 0, 1 }, legacy[2].Take(6));
        Assert.Equal(image, legacy.SelectMany(p => p.Skip(4)));
        Assert.Equal(legacy.Select(p => p), ptix.Take(3));
        Assert.Equal(new byte[] { 0xF2 }.Concat("012345SN1".ToByteArray()), ptix[3]);
        Assert.Null(FirmwareStreamGenerator.PTIXBootloaderPhoenix(BinaryFile.From(image), null));
    }
}
