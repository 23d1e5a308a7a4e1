/*
 * Finds Phoenix printers or bootloaders by probing every available serial port in parallel.
 * FindDevice and FindDevices list the ports and start one interrogation task per port. Each task
 * opens a device on its port, asks for its revision through Interrogate and returns the port name
 * on success or an empty string otherwise. The callers wait for every task, write a per-port
 * summary to the progress monitor and then pick out the non-empty results in port order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Logging;
using ZenvoVo.IO;
using ZenvoVo.IO.UART;

namespace ZenvoVo.Phoenix
{
    public static class Discovery
    {
        private static readonly ILog Log = LogProvider.For<PhoenixPrinter>();

        /// <summary>
        /// Shape shared by the two per-port probe factories, so FindDevice can choose one by device
        /// type and then use the same scan loop for either.
        /// </summary>
        private delegate Task<string> MakeInterrogationTask(string name, IProgressMonitor reporter = null, Action<IOErrorEventArgs> onError = null);

        /// <summary>
        /// Runs the blocking FindDevice on a background task; ConfigureAwait(false) keeps the
        /// continuation off the caller's context.
        /// </summary>
        public static async Task<string> FindDeviceAsync(DeviceTypes deviceType, IProgressMonitor reporter, string lastPort = "", Action<IOErrorEventArgs> onError = null)
        {
            return await Task.Factory.StartNew(() => FindDevice(deviceType, reporter, lastPort, onError)).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the first port, in scan order, whose probe found the requested device type, or
        /// an empty string if no port answered.
        /// </summary>
        public static string FindDevice(DeviceTypes deviceType, IProgressMonitor reporter = null, string lastPort = "", Action<IOErrorEventArgs> onError = null)
        {
            MakeInterrogationTask task;
            switch (deviceType)
            {
                case DeviceTypes.Phoenix:
                    task = MakeInterrogationTaskPhoenix;
                    break;

                case DeviceTypes.PhoenixBootloader:
                    task = MakeInterrogationTaskPhoenixBootloader;
                    break;

                // Device types with no probe return empty at once, without touching any port.
                default:
                    return string.Empty;
            }

            if (reporter == null)
            {
                // A no-op monitor replaces null, so the ReportMessage calls below need no null
                // checks.
                reporter = new DevNullMonitor();
            }

            // Duplicate and empty port names are dropped so that no port gets two concurrent
            // probes.
            List<string> ports = SerialLibrary.GetAvailablePorts(PortFilters.None, SerialLibraries.Microsoft)
                .Distinct()
                .Where(x => !string.IsNullOrEmpty(x))
                .ToList();

            // lastPort is moved to index 0 so its result, if any, wins FirstOrDefault below. It is
            // inserted even when it is not among the listed ports, which means it is still probed.
            if (!string.IsNullOrEmpty(lastPort))
            {
                ports.Remove(lastPort);
                ports.Insert(0, lastPort);
            }

            List<Task<string>> tasks = new List<Task<string>>(ports.Count);
            foreach (string item in ports)
            {
                // Every probe starts now and runs concurrently. Task i always belongs to ports[i],
                // and the summary and result loops depend on that pairing.
                tasks.Add(task(item, reporter, onError));
            }

            try
            {
                // Waits for all probes to finish. Faults are only reported to the monitor, and the
                // scan continues afterwards.
                Task.WaitAll(tasks.ToArray());
            }
            catch (AggregateException ex)
            {
                reporter.ReportMessage("One or more exceptions occurred: ");
                foreach (Exception inner in ex.Flatten().InnerExceptions)
                {
                    reporter.ReportMessage("   {0}", inner.Message);
                }
            }

            reporter.ReportMessage(string.Format("Completed scan of {0} ports", ports.Count));

            // Reports Found! or Nothing for each port. Every task has finished by now, so reading
            // Result does not block.
            for (int i = 0; i < tasks.Count; i++)
            {
                if ((i > ports.Count) || (i > tasks.Count))
                {
                    Log.Warn("Discovery task is out of sync");
                    continue;
                }

                string name = ((i < ports.Count) ? ports[i] : "REMOVED");
                string result = ((i < tasks.Count) && (!string.IsNullOrEmpty(tasks[i].Result)) ? "Found!" : "Nothing");
                reporter.ReportMessage("   Port " + name + ": " + result);
            }

            // The non-empty results are taken in task order, which is the port order built above.
            IEnumerable<string> source = from t in tasks
                                         select t.Result into s
                                         where !string.IsNullOrEmpty(s)
                                         select s;
            string device = source.FirstOrDefault();
            if (!string.IsNullOrEmpty(device))
            {
                return device;
            }

            return string.Empty;
        }

        /// <summary>
        /// Scans every port for Phoenix printers (not bootloaders) and returns every port that
        /// answered, in port order.
        /// </summary>
        public static IEnumerable<string> FindDevices(Action<IOErrorEventArgs> onError = null, IProgressMonitor monitor = null)
        {
            List<string> ports = SerialLibrary.GetAvailablePorts(PortFilters.None, SerialLibraries.Microsoft)
                .Distinct()
                .Where(x => !string.IsNullOrEmpty(x))
                .ToList();
            IProgressMonitor reporter = new DevNullMonitor();
            if (monitor != null)
            {
                reporter = monitor;
            }

            List<Task<string>> tasks = new List<Task<string>>(ports.Count);
            foreach (string item in ports)
            {
                tasks.Add(MakeInterrogationTaskPhoenix(item, reporter, onError));
            }

            try
            {
                Task.WaitAll(tasks.ToArray());
            }
            catch (AggregateException ex)
            {
                reporter.ReportMessage("One or more exceptions occurred: ");
                foreach (Exception inner in ex.Flatten().InnerExceptions)
                {
                    reporter.ReportMessage("   {0}", inner.Message);
                }
            }

            reporter.ReportMessage(string.Format("Completed scan of {0} ports", ports.Count));

            for (int i = 0; i < tasks.Count; i++)
            {
                if ((i > ports.Count) || (i > tasks.Count))
                {
                    Log.Warn("Discovery task is out of sync");
                    continue;
                }

                string name = ((i < ports.Count) ? ports[i] : "REMOVED");
                string result = ((i < tasks.Count) && (!string.IsNullOrEmpty(tasks[i].Result)) ? "Found!" : "Nothing");
                reporter.ReportMessage("   Port " + name + ": " + result);
            }

            // The query is lazy, but every task has already completed, so enumerating it only
            // reads the stored results.
            return from t in tasks
                   select t.Result into s
                   where !string.IsNullOrEmpty(s)
                   select s;
        }

        /// <summary>
        /// Starts a background probe that opens a PhoenixPrinter on the named port, forwards its
        /// serial error events to onError when one is given, and interrogates it. Any exception is
        /// reported to the monitor as a failure, and the task returns an empty string.
        /// </summary>
        private static Task<string> MakeInterrogationTaskPhoenix(string name, IProgressMonitor reporter = null, Action<IOErrorEventArgs> onError = null)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // The using block disposes the printer, and with it the serial device, once
                    // interrogation ends or throws.
                    using (PhoenixPrinter phoenixPrinter = new PhoenixPrinter(name, 19200))
                    {
                        phoenixPrinter.OnSerialErrorEvent += delegate (object _, IOErrorEventArgs o)
                        {
                            onError?.Invoke(o);
                        };
                        string result = Interrogate(reporter, phoenixPrinter);
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    reporter?.ReportFailure("Failed to check port: {0} {1}", name, ex.Message);
                    return string.Empty;
                }
            });
        }

        /// <summary>
        /// Same as the Phoenix probe, but it opens a PhoenixBootloader, pauses 200 ms before
        /// interrogating, and closes it explicitly before disposal.
        /// </summary>
        private static Task<string> MakeInterrogationTaskPhoenixBootloader(string name, IProgressMonitor reporter = null, Action<IOErrorEventArgs> onError = null)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    using (PhoenixBootloader phoenixPrinter = new PhoenixBootloader(name))
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(200.0));
                        phoenixPrinter.OnSerialErrorEvent += delegate (object _, IOErrorEventArgs o)
                        {
                            onError?.Invoke(o);
                        };
                        string result = Interrogate(reporter, phoenixPrinter);
                        phoenixPrinter.Close();
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    reporter?.ReportFailure("Failed to check port: {0} {1}", name, ex.Message);
                    return string.Empty;
                }
            });
        }

        /// <summary>
        /// Treats any port whose GetRevlev reply differs from Revlev.Invalid as a found device and
        /// returns that port's name; otherwise it returns empty. Exceptions are logged and reported
        /// to the monitor rather than thrown.
        /// </summary>
        private static string Interrogate(IProgressMonitor reporter, PhoenixPrinter printer)
        {
            reporter.ReportMessage("Checking port: {0}", printer.PortName);
            string port = string.Empty;
            try
            {
                Revlev revlev = printer.GetRevlev();
                if (revlev != Revlev.Invalid)
                {
                    reporter.ReportMessage("Discovered device on port: {0}", printer.PortName);
                    port = printer.PortName;
                }
                else
                {
                    reporter.ReportMessage("Nothing on port: {0}", printer.PortName);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Discovery failed for port {0}.", ex, printer.PortName);
                reporter.ReportFailure("Exception: " + ex.Message);
            }
            finally
            {
                // The printer is closed on every path, so the port is released even after a failed
                // query.
                printer.Close();
            }

            return port;
        }
    }
}
