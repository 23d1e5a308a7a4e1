/*
 * Drives a reports screen that prints date-range or daily reports and erases stored books records
 * through the screen's printer, MPrinter. Button handlers check the input or ask for confirmation,
 * then call the public print and erase methods. Each of those methods first checks MPrinter for
 * null, and if it is missing, shows an error dialog through the shared CustomDialogHelper instead
 * of acting. Erasing opens a progress child window before awaiting the printer. It then turns that
 * same window into a success or error result with an exit button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using NLog;
using PhoenixTools.Controls;
using ZenvoVo.Core;
using ZenvoVo.Phoenix.GamingTicket;

namespace PhoenixTools.Views
{
    /// <summary>
    /// Interaction logic for ReportsScreen.xaml
    /// </summary>
    public partial class ReportsScreen
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built once in the constructor around the main window and used for every message dialog
        /// this screen shows; the erase confirmation changes its button texts.
        /// </summary>
        private readonly CustomDialogHelper _mDialoger;

        public ReportsScreen()
        {
            InitializeComponent();
            // If the main window is not a MetroWindow, the 'as' cast leaves window null.
            var window = Application.Current.MainWindow as MetroWindow; //Grab the metro window running the app
            _mDialoger = new CustomDialogHelper(window);
            ScreenTitle = "Reports";
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the start and end dates are passed to
        /// GamingReport.Range as given.
        /// </summary>
        public async void PrintReportRange(DateTime start, DateTime end)
        {
            if (MPrinter == null)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error",
                    "Not connected to printer");
                Logger.Error("No printer connected, cannot print report range");
                return;
            }
            var rpt = GamingReport.Range(start, end);
            MPrinter.PrintReport(rpt);
        }

        public async void PrintReportToday()
        {
            if (MPrinter == null)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error", "Not connected to printer");
                Logger.Error("No printer connected, cannot print today's report");
                return;
            }
            MPrinter.PrintDailyReport();
        }

        /// <summary>
        /// Returns ReturnCode.UNKNOWN without opening any progress window when no printer is set;
        /// otherwise it returns the code from ClearBooksDataAsync after updating the dialog.
        /// </summary>
        public async System.Threading.Tasks.Task<ReturnCode> EraseRecordsAsync()
        {
            if (MPrinter == null)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error",
                    "Not connected to printer");
                Logger.Error("No printer connected, cannot erase reports");
                return ReturnCode.UNKNOWN;
            }
            var progress = new SafeProgressDialog {ExitButtonMessage = "Okay", IsIndeterminate = true, Title = "Erasing", Message = "Please wait..."};
            // Not awaited: the dialog stays open while the books are erased.
            _ = ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress, ChildWindowManager.OverlayFillBehavior.FullWindow);
            // Only SUCCESS counts as success here; every other code takes the error branch.
            var code = await MPrinter.ClearBooksDataAsync();
            if (code == ReturnCode.SUCCESS)
            {
                // Both branches set Progress to 1 and leave indeterminate mode so the bar shows as
                // complete, and they reveal the exit button so the user can close the window.
                progress.Progress = 1;
                progress.ShowExitButton = true;
                progress.IsIndeterminate = false;
                progress.Title = "Success";
                progress.Message = "All Books Records Erased";
                Logger.Info("User selected to erase books records, process then completed successfully");
            }
            else
            {
                progress.Progress = 1;
                progress.ShowExitButton = true;
                progress.IsIndeterminate = false;
                progress.Title = "Error";
                progress.Message = "Failed to erase records";
                Logger.Info("User selected to erase books records, process failed to complete");
            }
            return code;
        }

        private async void btnPrintRange_Click(object sender, RoutedEventArgs e)
        {
            // The start date is checked first, so the end-date message appears only once a start
            // date is chosen.
            if (StartDate.SelectedDate == null)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error",
                    "You must select a start date");
                return;
            }
            if (EndDate.SelectedDate == null)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error",
                    "You must select an end date");
                return;
            }
            // Both SelectedDate values are known to be set at this point, so .Value reads the
            // chosen dates.
            PrintReportRange(StartDate.SelectedDate.Value, EndDate.SelectedDate.Value);
        }

        private void btnPrintToday_Click(object sender, RoutedEventArgs e)
        {
            PrintReportToday();
        }

        private async void btnEraseRecords_Click(object sender, RoutedEventArgs e)
        {
            // Relabels the two buttons of the confirmation dialog below as Yes and Abort.
            _mDialoger.Settings.AffirmativeButtonText = "Yes";
            _mDialoger.Settings.NegativeButtonText = "Abort";
            var result = await _mDialoger.ShowMessageAsync(MessageDialogStyle.AffirmativeAndNegative, "Warning", "Are you sure you want to erase all records?");
            var progress = new SafeProgressDialog { ExitButtonMessage = "Okay", IsIndeterminate = true };
            // Only an explicit Affirmative result erases; Abort or any other result shows the
            // aborted notice instead.
            if (result == MessageDialogResult.Affirmative)
                await EraseRecordsAsync();
            else
            {
                Logger.Info("Erase Records Aborted Okay");
                progress.Title = "Aborted";
                progress.Message = "No data deleted";
                progress.Progress = 1;
                progress.ShowExitButton = true;
                progress.IsIndeterminate = false;
                // Unlike the erase progress window, this notice is awaited, so the handler
                // finishes only after the child window task completes.
                await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress, ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
        }
    }
}
