// Stand-in (not part of the product): command line entry of the software Phoenix printer.
using System;
using System.Threading;

namespace PhoenixStandIn;

/// <summary>Runs the stand-in printer until Ctrl+C or the process is stopped.</summary>
public static class Program
{
    /// <summary>Arguments: far pty path, revision text, model byte, optional "bootloader".</summary>
    public static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: PhoenixPrinter.exe FAR_PTY REVISION MODEL [bootloader]");
            return 2;
        }

        using (var printer = new StandInPrinter(args[0], args[1], byte.Parse(args[2])) { InBootloader = args.Length > 3 && args[3] == "bootloader" })
        {
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                done.Set();
            };
            printer.Start();
            Console.WriteLine("Stand-in Phoenix printer on {0}: {1}, model {2}{3}", args[0], args[1], args[2], printer.InBootloader ? ", bootloader" : "");
            done.WaitOne();
        }

        return 0;
    }
}
