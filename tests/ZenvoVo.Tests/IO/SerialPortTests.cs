/*
 * Drives a port built by SerialPortBuilder over a socat pty pair, and reads and writes the far end
 * as plain files. The constructor starts socat and waits for both links, and Dispose stops it and
 * deletes them. Because xUnit makes a new instance for each test, each test gets a fresh pair. One
 * test checks the settings, a transfer in each direction and the read timeout. The other checks
 * that Send with an infinite timeout waits for a late reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZenvoVo.IO.UART;

namespace ZenvoVo.Tests.IO;

/// <summary>
/// Runs over a socat pty pair: the port end is linked where Mono lists serial ports, the far end
/// is opened as a plain file. Needs socat and the pty shim preloaded (see README).
/// </summary>
public sealed class SerialPortTests : IDisposable
{
    private const string PortName = "/dev/ttyUSB_PHXIO";
    private const string FarName = "/tmp/phxio_far";
    private readonly Process _socat;

    public SerialPortTests()
    {
        // Stale links from an earlier run are removed first, so the wait below sees only the new
        // ones.
        File.Delete(PortName);
        File.Delete(FarName);
        _socat = Process.Start(new ProcessStartInfo("socat",
            $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={FarName}") { UseShellExecute = false });
        // Polls up to 100 times at 50 ms, about 5 s, and goes on even if socat never creates the
        // links.
        for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(FarName)); i++)
        {
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        if (!_socat.HasExited)
        {
            _socat.Kill();
        }
        _socat.WaitForExit(5000);
        _socat.Dispose();
        File.Delete(PortName);
        File.Delete(FarName);
    }

    [Fact]
    public async Task PrinterPort_ExchangesBytesAndTimesOutWhenSilent()
    {
        Assert.Contains(PortName, SerialLibrary.GetAvailablePorts());
        using var port = new SerialPortBuilder(PortName)
            .SetUartLibrary(SerialLibraries.Microsoft)
            .SetBaudRate(19200)
            .SetReadTimeout(TimeSpan.FromMilliseconds(1500))
            .SetReadDelay(TimeSpan.Zero)
            .Build();
        using var farIn = new FileStream(FarName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var farOut = new FileStream(FarName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);

        Assert.True(port.Open());
        // Data bits, stop bits and parity were never set, so these are the builder's defaults.
        Assert.Equal("19200 8 One None", $"{port.BaudRate} {port.Databits} {port.Stopbits} {port.Parity}");
        port.Write(new byte[] { 0x03, 0xFC, 0x01, 0x00 });
        var request = new byte[4];
        // The far-end read runs in a task raced against a 3 s delay, so a lost write fails the
        // test instead of hanging it. Read may return fewer than 4 bytes, so only the bytes it
        // read are compared.
        var read = Task.Run(() => farIn.Read(request, 0, 4));
        Assert.Same(read, await Task.WhenAny(read, Task.Delay(3000)));
        Assert.Equal(new byte[] { 0x03, 0xFC, 0x01, 0x00 }, request.Take(await read));

        farOut.Write(new byte[] { 0xAA, 0x55 }, 0, 2);
        farOut.Flush();
        Assert.Equal(new byte[] { 0xAA, 0x55 }, port.ReadN(2));

        var watch = Stopwatch.StartNew();
        Assert.Throws<TimeoutException>(() => port.ReadN(1));
        // With the 1.5 s read timeout the wait must take between 1.3 s and 5 s, which leaves slack
        // for a slow host.
        Assert.InRange(watch.ElapsedMilliseconds, 1300, 5000);
    }

    [Fact]
    public async Task PrinterPort_SendWaitsForLateReplyWhenReadTimeoutIsInfinite()
    {
        using var port = new SerialPortBuilder(PortName)
            .SetUartLibrary(SerialLibraries.Microsoft)
            .SetReadTimeout(Timeout.InfiniteTimeSpan)
            .SetReadDelay(TimeSpan.Zero)
            .Build();
        using var farIn = new FileStream(FarName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var farOut = new FileStream(FarName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);

        Assert.True(port.Open());
        // Send blocks until a reply arrives, so it runs on the thread pool while the far end
        // answers.
        var send = Task.Run(() => port.Send(new byte[] { 0x03, 0xFC, 0x01, 0x00 }));
        var request = new byte[4];
        var read = Task.Run(() => farIn.Read(request, 0, 4));
        Assert.Same(read, await Task.WhenAny(read, Task.Delay(3000)));
        // The 300 ms pause makes the reply late, so Send must still be waiting for it.
        await Task.Delay(300);
        farOut.Write(new byte[] { 0x06 }, 0, 1);
        farOut.Flush();
        Assert.Same(send, await Task.WhenAny(send, Task.Delay(3000)));
        Assert.Equal(new byte[] { 0x06 }, await send);
    }
}
