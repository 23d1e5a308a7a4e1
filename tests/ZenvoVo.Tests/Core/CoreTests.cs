using System;
using System.Linq;
using NLog.Config;
using NLog.Targets;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Utilities;

namespace ZenvoVo.Tests.Core;

public class CoreTests
{
    [Fact]
    public void HexText_RoundTripsWithDelimiters()
    {
        var bytes = new byte[] { 0x00, 0x7F, 0xAB, 0xFF };
        var text = bytes.ByteArrayToHexString(", ");

        Assert.Equal("00, 7F, AB, FF", text);
        Assert.Equal(bytes, text.ToByteArray(ByteConversionTypes.Hex));
        Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0xE2, 0x40 }, "000001E240".ToByteArray(ByteConversionTypes.Hex));
    }

    [Fact]
    public void Bcd_RoundTripsEveryTwoDigitValue()
    {
        Assert.Equal((char)0x24, 24.ToLsbBCD());
        Assert.Equal((char)0x24, 2024.ToLsbBCD());
        Assert.All(Enumerable.Range(0, 100), v => Assert.Equal(v, v.ToLsbBCD().FromLsbBCD()));
        Assert.Equal("24 09", new byte[] { 0x24, 0x09 }.ByteArrayToBCDString(" "));
    }

    [Fact]
    public void LinkedArrayList_WalksToNullAtTheEndAndResets()
    {
        var list = new LinkedArrayList { new byte[] { 1 }, new byte[] { 2 } };

        list.Reset();
        Assert.Equal(new byte[] { 1 }, list.Value);
        Assert.Equal(new byte[] { 2 }, list.Next);
        Assert.Null(list.Next);
        Assert.Null(list.Next);
        Assert.Null(list.Value);
        list.Reset();
        Assert.Equal(new byte[] { 1 }, list.Value);
    }

    [Fact]
    public void Crc32_OfTheCheckString()
    {
        Assert.Equal(0xCBF43926u, Crc32.ComputeChecksum("123456789".ToByteArray()));
    }

    [Fact]
    public void Logger_WritesFormattedMessagesThroughNLog()
    {
        var target = new MemoryTarget { Layout = "${logger}|${level}|${message}|${exception:format=message}" };
        var config = new LoggingConfiguration();
        config.AddRuleForAllLevels(target);
        NLog.LogManager.Configuration = config;
        try
        {
            LogProvider.For<CoreTests>().ErrorException("port {0} failed", new InvalidOperationException("boom"), "COM3");
            LogProvider.GetCurrentClassLogger().Info("literal {braces}");

            Assert.Equal(new[]
            {
                "ZenvoVo.Tests.Core.CoreTests|Error|port COM3 failed|boom",
                "ZenvoVo.Tests.Core.CoreTests|Info|literal {braces}|"
            }, target.Logs);
        }
        finally
        {
            NLog.LogManager.Configuration = null;
        }
    }
}
