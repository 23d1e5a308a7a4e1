using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.IO;
using ZenvoVo.Phoenix;

namespace PhoenixTools
{
    /// <summary>
    /// Explicit interface implementation for discovery and release of a serial device
    /// </summary>
    public sealed class ExclusiveDiscovery : INotifyPropertyChanged
    {
        /// <summary>
        /// One slot, so Discover and SetDisconnected never work on the printer at the same time.
        /// </summary>
        private readonly SemaphoreSlim _sync;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Discovery ExclusiveDiscovery Controller
        /// </summary>
        public ExclusiveDiscovery()
        {
            _sync = new SemaphoreSlim(1);
            ConnectionState = ConnectionStates.Disconnected;
        }
     
        /// <summary>
        /// Occurs when agent completes discovery
        /// </summary>
        public event EventHandler OnProcessCompleted;

        /// <summary>
        /// Occurs when serial exception event is recieved
        /// </summary>
        public event EventHandler<IOErrorEventArgs> OnSerialErrorEvent;

        private void RaiseProcessCompleted()
        {
            OnProcessCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the error event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IOErrorEventArgs"/> instance containing the event data.</param>
        private void SerialDevice_OnSerialError(object sender, IOErrorEventArgs e)
        {
            // A null e is not logged but is still forwarded to subscribers.
            if (e != null)
                Logger.Error("Serial port {0} error event received: {1}", e.PortName, e.ErrorType.GetEnumName());

            OnSerialErrorEvent?.Invoke(this, e);
        }

        private PhoenixPrinter _mPrinter;
        private ConnectionStates _mConnectionState;
        private string _mLastPort;

        /// <summary>
        /// Gets or sets the most recent serial device.
        /// </summary>
        public PhoenixPrinter Printer
        {
            get => _mPrinter;
            private set
            {
                _mPrinter = value;
                NotifyPropertyChanged("Printer");
            }
        }

        /// <summary>
        /// Gets or sets the current port the device resides on.
        /// </summary>
        public string CurrentPort
        {
            get => _mLastPort;
            private set
            {
                _mLastPort = value;
                NotifyPropertyChanged("CurrentPort");
            }
        }

        /// <summary>
        /// Gets or set the connection state.
        /// </summary>
        public ConnectionStates ConnectionState
        {
            get => _mConnectionState;
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                _mConnectionState = value;
                NotifyPropertyChanged("ConnectionState");
            }
        }

        /// <summary>
        /// Explicits the discovery of serial device with exclusive access to serial port.
        /// </summary>
        public async void Discover()
        {
            // Discover gives up rather than queue when the slot is taken; SetDisconnected waits
            // instead. This early return raises no OnProcessCompleted. Because the method is async
            // void, that event is the only completion signal.
            if (_sync.CurrentCount == 0)
            {
                Logger.Trace(">>@@@@@@@ No Handles available::Agent Abort");
                
                return;
            }
            await _sync.WaitAsync();

            ConnectionState = ConnectionStates.Scanning;

            Logger.Trace(">>++++++++++++sync received");

            try
            {
                // Clean our resources first...
                if (Printer != null)
                {
                    // Unsubscribe first so errors from the closing port are not forwarded. The
                    // sleep blocks the calling thread for 100 ms.
                    Printer.OnSerialErrorEvent -= SerialDevice_OnSerialError;
                    Printer.Close();
                    Thread.Sleep(100);
                    Printer.Dispose();
                    Printer = null;
                }

                // Discover new resources...
                var badPorts = new ConcurrentBag<IOErrorEventArgs>();
                var reporter = new PrinterDiscoveryReporter();

                // The previous port is passed to the search, and the result replaces it; empty or
                // null means nothing was found.
                CurrentPort = await Discovery.FindDeviceAsync(DeviceTypes.Phoenix, reporter, CurrentPort,
                    o =>
                    {
                        badPorts.Add(o);
                    });

                if (string.IsNullOrEmpty(CurrentPort))
                {
                    // Application could be in bootloader mode...
                    CurrentPort = await Discovery.FindDeviceAsync(DeviceTypes.PhoenixBootloader, reporter, CurrentPort);

                    if (!string.IsNullOrEmpty(CurrentPort))
                    {
                        Logger.Info("Found a bootloader!");
                    }
                }

                if (string.IsNullOrEmpty(CurrentPort))
                {
                    ConnectionState = ConnectionStates.Disconnected;

                    foreach (var evt in badPorts)
                    {
                        SerialDevice_OnSerialError(this, evt);
                    }
                }
                else
                {
                    try
                    { 
                        Logger.Trace("Attempting to attached to discovered device: {0}", CurrentPort);

                        Printer = new PhoenixPrinter(CurrentPort, 19200);

                        Printer.OnSerialErrorEvent += SerialDevice_OnSerialError;

                        //Must be called to set IsBootloader Flag
                        await Printer.ReadFirmwareInfoAsync();

                        // The state becomes Connected only after firmware info is read. Any
                        // failure while opening or reading leaves it Disconnected.
                        ConnectionState = ConnectionStates.Connected;

                        Logger.Info("Device found on port {0} will be used for this session", CurrentPort);
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Failed to connect to device on port {0}: {1}", CurrentPort, e.Message);
                        // A printer opened before the failure is released, so the port is free.
                        if (Printer != null)
                        {
                            Printer.OnSerialErrorEvent -= SerialDevice_OnSerialError;
                            Printer.Dispose();
                            Printer = null;
                        }
                        ConnectionState = ConnectionStates.Disconnected;
                    } 
                }
            }
            finally
            {
                Logger.Trace("<<============discovery agent released");
                // Released before the completion event, so a handler that calls Discover again
                // finds the slot free.
                _sync.Release();
                RaiseProcessCompleted();
            }
        }

        /// <summary>
        /// Setting printer instance to disconnected state.
        /// </summary>
        /// <param name="nonotify">If true, prevents property changed event from firing.</param>
        internal async void SetDisconnected(bool nonotify = false)
        {
            Logger.Info("Setting printer to disconnected state");

            await _sync.WaitAsync();

            Logger.Trace(">>++++++++++++sync received");
            try
            {
                if (Printer != null)
                {
                    Printer.OnSerialErrorEvent -= SerialDevice_OnSerialError;
                    Printer.Close();
                    Thread.Sleep(100);
                    Printer.Dispose();

                    // With nonotify the backing fields are written directly, so no PropertyChanged
                    // fires for Printer or ConnectionState. The early return below still passes
                    // through finally and releases the semaphore.
                    if (nonotify)
                    {
                        _mPrinter = null;
                    }
                    else
                    {
                        Printer = null;
                    }
                }

                if (nonotify)
                {
                    _mConnectionState = ConnectionStates.Disconnected;
                    return;
                }

                ConnectionState = ConnectionStates.Disconnected;
            }

            finally
            {
                Logger.Trace("<<============discovery agent released");
                _sync.Release();
            }
        }

        #region Notify Property Changed Members
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        // This method is called by the Set accessor of each property.
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
