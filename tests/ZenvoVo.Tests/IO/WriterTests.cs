/*
 * Logs one exchange through FileWriter and MemoryWriter in each format and compares the bytes,
 * read back as ASCII, with the expected text.
 */
using System;
using System.IO;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.IO.File;

namespace ZenvoVo.Tests.IO;

public class WriterTests
{
    /// <summary>One exchange (Tx 01 7F 24, Rx AA) logged in each format; ~ stands for a newline.</summary>
    [Theory]
    [InlineData(FileFormats.BIN, "TX \u0001\u007F$RX \u00AA")]
    [InlineData(FileFormats.TXT, "TX 01 7F 24~RX AA~")]
    [InlineData(FileFormats.PIN, "TX \u0001 \u007F $~RX \\xAA~")]
    public void Writers_LogOneExchangeInEachFormat(FileFormats format, string expected)
    {
        expected = expected.Replace("~", Environment.NewLine);
        var path = Path.GetTempFileName();
        try
        {
            var file = new FileWriter(format, path) { TxPrefix = "TX ", RxPrefix = "RX " };
            var memory = new MemoryWriter(format, path) { TxPrefix = "TX ", RxPrefix = "RX " };
            void LogExchange(IWriter writer)
            {
                writer.WriteTx(new byte[] { 0x01, 0x7F, 0x24 });
                writer.WriteRx(new byte[] { 0xAA });
            }

            LogExchange(file);
            // FileWriter writes at once, so the file holds the exchange right after it.
            Assert.Equal(expected, File.ReadAllBytes(path).ByteArrayToASCIIString());
            LogExchange(memory);
            // DumpToFile replaces the file's contents instead of adding to them, which is why the
            // file still matches a single exchange.
            memory.DumpToFile();
            Assert.Equal(expected, File.ReadAllBytes(path).ByteArrayToASCIIString());
            LogExchange(memory);
            // The buffer holds only the second exchange, so DumpToFile emptied it, and a further
            // DumpToBuffer finds nothing left.
            Assert.Equal(expected, memory.DumpToBuffer().ByteArrayToASCIIString());
            Assert.Empty(memory.DumpToBuffer());
        }
        finally
        {
            File.Delete(path);
        }
    }
}
