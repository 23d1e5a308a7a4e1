using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PhoenixStandIn;
using Xunit;
using ZenvoVo.Phoenix;

namespace ZenvoVo.Tests.Printer;

/// <summary>
/// A socat pty pair whose near end has a name Mono lists as a serial port (/dev/ttyUSB_PHX...), and
/// the stand-in printer serving the far end in-process. Needs LD_PRELOAD=libptyshim.so.
/// </summary>
public sealed class PrinterFixture : IDisposable
{
    /// <summary>Revision text of a SEN2 1.22 printer (most options supported).</summary>
    public const string Sen2 = "1.22PHXFW1258-SEN2-001.22";

    private readonly Process _socat;
    private readonly string _far = $"/tmp/phx_far_{Process.GetCurrentProcess().Id}";
    private StandInPrinter _device;

    public PrinterFixture()
    {
        Assert.Contains("ptyshim", Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "");
        Port = $"/dev/ttyUSB_PHX{Process.GetCurrentProcess().Id}";
        // links left by a killed run may point at the pty this run gets: Discovery would probe it twice
        foreach (string link in Directory.GetFiles("/dev", "ttyUSB_PHX*"))
        {
            if (int.TryParse(link.Substring(14), out int pid) && !IsRunning(pid))
            {
                File.Delete(link);
            }
        }

        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={_far}") { UseShellExecute = false });
        for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(_far)); i++)
        {
            Thread.Sleep(50);
        }

        Library.Init();
        Directory.CreateDirectory(Path.GetDirectoryName(Library.InternalDatabaseLocation));
    }

    /// <summary>The port name the program opens.</summary>
    public string Port { get; }

    /// <summary>How many file handles of this process are open on the port's pty.</summary>
    public int OpenHandles() => Directory.GetFiles("/proc/self/fd").Count(fd => Target(fd) == Target(Port));

    [DllImport("libc")]
    private static extern int readlink(string path, byte[] buffer, int size);

    private static string Target(string link)
    {
        var buffer = new byte[256];
        int length = readlink(link, buffer, buffer.Length);
        return length < 0 ? null : Encoding.ASCII.GetString(buffer, 0, length);
    }

    /// <summary>Replaces the running stand-in with a fresh one.</summary>
    public StandInPrinter Device(string revision = Sen2, byte model = (byte)PhoenixModels.TI_1246_OEM, bool bootloader = false)
    {
        _device?.Stop();
        _device = new StandInPrinter(_far, revision, model) { InBootloader = bootloader };
        _device.Start();
        return _device;
    }

    public void Dispose()
    {
        _device?.Stop();
        if (!_socat.HasExited)
        {
            _socat.Kill();
        }

        _socat.WaitForExit(2000);
        File.Delete(Port);
        File.Delete(_far);
    }

    private static bool IsRunning(int pid)
    {
        try
        {
            return !Process.GetProcessById(pid).HasExited;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}

[CollectionDefinition("Printer")]
public class PrinterCollection : ICollectionFixture<PrinterFixture>
{
}
