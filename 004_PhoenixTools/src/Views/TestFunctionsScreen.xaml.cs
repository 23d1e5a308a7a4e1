/*
 * Backs the printer test screen: each button handler first checks for a connected printer in
 * MPrinter, and if there is none it logs an error and returns. Otherwise it calls one printer test
 * operation. Async handlers await the printer and show the result in a MahApps dialog through
 * _mDialoger, which is created once from the application's main window. On load, the access level
 * from Authorizer decides whether the serial number card is shown, and the serial number handler
 * checks that mode again. The burn-in check can ask the user to turn burn-in monitoring on and
 * then report the outcome.
 */
namespace PhoenixTools.Views
{
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using PhoenixTools.ViewModels;
    using ZenvoVo.Core;
    using ZenvoVo.Dongle;
    using ZenvoVo.Phoenix.GamingTicket;

    public partial class TestFunctionsScreen
    {
        private readonly CustomDialogHelper _mDialoger;
        private ToolsModes _accessMode;

        public TestFunctionsScreen()
        {
            InitializeComponent();

            MahApps.Metro.Controls.MetroWindow mainWindow = System.Windows.Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;
            _mDialoger = new CustomDialogHelper(mainWindow);
            ScreenTitle = "Tests";
        }

        public ToolsModes AccessMode
        {
            get => _accessMode;
            set
            {
                _accessMode = value;
                // The notification is raised on every assignment, even when the mode has not
                // changed, because no equality check is made here.
                NotifyPropertyChanged(nameof(AccessMode));
            }
        }

        private void btnTestCoinIn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // In the printer handlers, a click with no printer attached only writes to the log;
            // the user sees no dialog.
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot test coin in ticket");
                return;
            }
            MPrinter.TestPrintTicket(GamingTicketTypes.Coin);
        }

        private void btnNoteIn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot test note in ticket");
                return;
            }
            MPrinter.TestPrintTicket(GamingTicketTypes.Note);
        }

        private void btnPayout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot test payout ticket");
                return;
            }
            MPrinter.TestPrintTicket(GamingTicketTypes.Payout);
        }

        private void btnFullCut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot test full cut ticket");
                return;
            }
            // The argument picks the cut type: true here for a full cut, false in the partial cut
            // handler.
            MPrinter.DoCutterTest(true);
        }

        private void btnPartialCut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot test partial cut ticket");
                return;
            }
            MPrinter.DoCutterTest(false);
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private async void btnReqSecurity_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot test security number ticket");
                return;
            }
            var securityCode = await MPrinter.ReadSecurityNumberAsync();
            // The dialog shows the AdjustedString of the security number read from the printer.
            await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,"Security Code",
                    securityCode.AdjustedString);
        }

        private async void btnReqStatus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot read registers cut ticket");
                return;
            }
            var firmware = await MPrinter.ReadFirmwareInfoAsync();
            var dips = firmware.DipSwitchState;
            var ers0 = firmware.NonFatalErrors;
            var ers1 = firmware.FatalErrors;
            var cntrl = firmware.EscPosReg;
            // DIPS is the bitwise complement of the switch state masked to its low three bits, so
            // a state of 5 (binary 101) gives 2 and prints "DIPS=02H". The other registers print
            // as at least two hex digits, so 12 prints as "0CH". The fields are separated by tabs.
            var debug = $"DIPS={(byte) (~(int) dips & 7):X2}H\t" +
                        $"ERS0={(int) ers0:X2}H\t" +
                        $"ERS1={(int) ers1:X2}H\t" +
                        $"CNTRL={(int) cntrl:X2}H";
            await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,"Status Registers", debug);
        }

        private void btnPrintTestPattern_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot print test pattern");
                return;
            }
            MPrinter.PrintTestPattern();
        }

        private void btnSetSerialNumber_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The access check runs before the printer check, so outside service center mode only
            // that error is logged, even with no printer.
            if (!AccessMode.Has(ToolsModes.ServiceCenterMode))
            {
                Logger.Error("Not in service center mode, cannot set serial number");
                return;
            }
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot set serial number");
                return;
            }
            // RaiseReconnectRequest is handed to the entry window as a callback.
            SerialNumberEntryWindow.Show(this, MPrinter, RaiseReconnectRequest);
        }

        private async void btnClearPairingCode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MPrinter == null)
            {
                Logger.Error("No printer connected, cannot clear serial number");
                return;
            }
            // An unpaired printer gets an error dialog, and no clear is attempted.
            if (MPrinter.IsPairedToSentry() == ReturnCode.PhoenixNotPaired)
            {
                await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, "Error", "Printer is not paired to a Sentry");
                return;
            }
            var code = MPrinter.ClearPairingCode();
            if (code != ReturnCode.Success)
            {
                await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, "Error", "Failed to unlink printer: {0}", code);
                return;
            }
            await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,"Succes", "Printer has been unlinked!");
        }

        private async void btnQaBurnCheck_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // One message is built up across the branches, then logged and shown in a single
            // dialog at the end.
            var sb = new StringBuilder();

            sb.Append("Burn-in: ");
            if (MPrinter == null)
            {
                sb.Append("No printer connected\n");
            }
            else
            {
                var retVal = await MPrinter.IsBurnInEnabledAsync();

                // There are three outcomes: NotSupported, PhoenixNotPaired (handled as the
                // disabled state, with an offer to enable), and any other code (handled as
                // enabled, followed by reading the hours).
                if (retVal == ReturnCode.NotSupported)
                {
                    sb.Append("Not Supported\n");
                }
                else if (retVal == ReturnCode.PhoenixNotPaired)
                {
                    if (await TryEnableBurnIn())
                    {
                        // The builder is cleared so the "Burn-in: " prefix is dropped and only the
                        // enabled notice remains.
                        sb.Clear();
                        sb.Append("Burn-in enabled. Leave Phoenix powered on to track hours under burn.");
                    }
                    else
                    {
                        sb.Append("Disabled\n");
                    }
                }
                else
                {
                    sb.Append("Enabled\n");

                    var hours = await MPrinter.ReadBurnInTimeValueAsync();

                    // A negative hour count means the read failed, so no number is shown.
                    if (hours < 0)
                    {
                        sb.Append("Error Reading Hours, try again\n");
                    }
                    else
                    {
                        sb.AppendFormat("{0} Hours\n", hours);
                    }
                }
            }

            string message = sb.ToString();
            Logger.Info(message);

            await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, "Burn-in Stats", message);
        }

        private async Task<bool> TryEnableBurnIn()
        {
            var result = await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, "Change Config", "Burn-in check is disabled. Enable now?");

            // Only a Negative answer cancels; any other dialog result goes on to enable
            // monitoring.
            if (result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative)
            {
                return false;
            }

            var rc = await MPrinter.EnableBurnInMonitoringAsync(true);
            Logger.Info("Attempt to enable burn-in result: {0}", rc.GetEnumName());

            // Only ReturnCode.Ok counts as success; any other code makes the caller report
            // "Disabled".
            return rc == ReturnCode.Ok;
        }

        /// <summary>
        /// The access level is read on each load. The serial number card is collapsed unless the
        /// mode includes ServiceCenterMode.
        /// </summary>
        private async void TestFunctionsScreen_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting the mode through the property notifies bindings before the card visibility
            // is updated.
            AccessMode = await Authorizer.GetAccessLevel(true);
            setSerialNumberCard.Visibility = AccessMode.Has(ToolsModes.ServiceCenterMode) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
