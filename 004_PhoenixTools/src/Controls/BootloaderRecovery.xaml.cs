/*
 * Shows a child window that flashes a user-chosen file to a Phoenix bootloader on the given port
 * and reports progress in a separate dialog. The constructor stores the port name, the initial
 * status text and a completion callback, and sets itself as the data context so the bound
 * properties raise PropertyChanged. When a file action fires, the handler opens the bootloader,
 * shows the progress dialog on the owning window without awaiting it, and flashes the file. On
 * success it then tries to recover the connection. This window closes once the bootloader is
 * disposed, while the dialog's close runs the callback.
 */
using System.ComponentModel;
using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Phoenix;

namespace PhoenixTools.Controls
{
    /// <summary>
    /// Interaction logic for BootloaderRecovery.xaml
    /// </summary>
    public partial class BootloaderRecovery : ChildWindow, INotifyPropertyChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private string _mPortname;
        private string _mStatusMessage;
        /// <summary>
        /// Runs when the progress dialog closes, not when flashing ends, and may be null.
        /// </summary>
        private readonly OnComplete _mOnComplete;
        
        public delegate void OnComplete();
        public BootloaderRecovery(string portName, string statusMessage, OnComplete onComplete)
        {
            InitializeComponent();
            DataContext = this;
            _mPortname = portName;
            StatusMessage = statusMessage;
            _mOnComplete = onComplete;
        }

        public string Portname
        {
            get => _mPortname;
            set
            {
                _mPortname = value;
                NotifyPropertyChanged("Portname");
            }
        }

        public string StatusMessage
        {
            get => _mStatusMessage;
            set
            {
                _mStatusMessage = value;
                NotifyPropertyChanged("StatusMessage");
            }
        }

        private async void DropOrBrowserLoaderControl_OnOnFileActionClicked(object sender, FileActionEventArgs e)
        {
            using (var bootloader = new PhoenixBootloader(Portname))
            {
                var progress = new SafeProgressDialog
                {
                    Title = "Please Wait...",
                    Message = "Do not disconnect Phoenix printer",
                    ExitButtonMessage = "Okay"
                };
                
                var monitor = new ProgressMonitor();
                // Flash progress drives the dialog's bar, while flash messages go only to the log.
                monitor.OnFlashProgressUpdated += (s, a) =>
                {
                    progress.Progress = a.Progress;
                };
                monitor.OnFlashMessage += (s, a) =>
                {
                    Logger.Info(a.Message);
                };
                progress.OnDialogClosed += (s, a) =>
                {
                    _mOnComplete?.Invoke();   
                };
                
                
                // Not awaited: the dialog stays open while the bootloader is flashed.
                _ = ChildWindowManager.ShowChildWindowAsync(
                    Window.GetWindow(this),
                    progress,
                    ChildWindowManager.OverlayFillBehavior.FullWindow);
                    
                
                
                
                var c = await bootloader.FlashUpdateAsync(e.FilePath, monitor);
                Logger.Info("Bootloader recovery result: {0}", c.GetEnumName());
                // On failure only the dialog text changes and no connection recovery is tried.
                if (c != ReturnCode.Success)
                {
                    progress.Message = $"Failed to update: {c.GetEnumName()}";

                }
                else
                {
                    // The recovery result is logged but not checked, so the reconnect prompt
                    // appears either way.
                    c = await bootloader.RecoverConnectionAsync(7000);
                    Logger.Info("Bootloader connection recovery result: {0}", c.GetEnumName());
                    progress.Message = "Disconnect and Reconnect USB port now";
                }

                // The exit button appears only after the outcome is known, so the dialog and its
                // completion callback cannot be dismissed mid-flash.
                progress.ShowExitButton = true;
            }
            
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass property names as string literals, which must match the bound names
        /// exactly.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
