/*
 * Reads and writes the printer's incremental payout limit. `MaxPayout` in the view model carries
 * the value both ways. `Refresh` copies the printer's limit into the view model.
 * `ApplyOnScreenChanges` writes the view-model value and reports the outcome in a dialog.
 * `ApplyDefaults` resets the value first and then applies it. All dialogs go through one
 * `CustomDialogHelper`, which is built from the main window when the screen is constructed.
 */
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using PhoenixTools.Controls;
using PhoenixTools.ViewModels;
using ZenvoVo.Core;
using ZenvoVo.Phoenix;

namespace PhoenixTools.Views
{
    public partial class IncrementalPayoutScreen : BaseScreen
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IncrementalPayoutViewModel _viewModel;
        private readonly CustomDialogHelper _mDialoger;

        public IncrementalPayoutScreen()
        {
            InitializeComponent();
            // The only entry pairs `Specials.U31` with revision 1.0.
            SupportedSpecials = new System.Collections.Generic.List<(Specials, Revlev)>() { (Specials.U31, new Revlev(1, 0)) };
            ScreenTitle = "Payout";
            // The same instance serves as binding source and as `_viewModel`, so values typed in
            // the view are the values that apply sends, and refresh results appear in the view.
            DataContext = _viewModel = new IncrementalPayoutViewModel();
            
            // The `as` cast yields null when the main window is not a `MetroWindow`, and that null
            // goes to the dialog helper.
            var window = System.Windows.Application.Current.MainWindow as MetroWindow;
            _mDialoger = new CustomDialogHelper(window);
        }

        public override bool ShowApplyButton => true;
        public override bool ShowRefreshButton => true;
        public override bool ShowDefaultButton => true;

        /// <summary>
        /// Returns `NoAction` without a printer. `RETURN_CODE_MISSING_FEATURE` is tested before the
        /// general non-success check, because that check would also catch it and show only the
        /// generic message.
        /// </summary>
        public override async Task<ScreenActionResult> ApplyOnScreenChanges(PhoenixPrinter printer)
        {
            if (printer == null) return ScreenActionResult.NoAction;
            var result = await printer.SetIncrementPayoutLimitAsync(_viewModel.MaxPayout);
            // The log line pairs the enum name of the result with the printer's `LastQuerySummary`
            // text for the same query.
            Logger.Info("SetPayout result: {0} ({1})", result.GetEnumName(), printer.LastQuerySummary.Summary);
            if (result == ReturnCode.RETURN_CODE_MISSING_FEATURE)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error", "U31 Firmware is Required");
                return ScreenActionResult.Failure;
            }
            
            if (result != ReturnCode.SUCCESS)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error", "Failed to set payout limit");
                return ScreenActionResult.Failure;
            }

            await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Success", "Successfully set incremental payout maximum!");
            return ScreenActionResult.Success;
        }

        /// <summary>
        /// `MaxPayout` is overwritten before the write, so the view shows `DefaultValue` even when
        /// the apply that follows fails or finds no printer.
        /// </summary>
        public override Task<ScreenActionResult> ApplyDefaults(PhoenixPrinter printer)
        {
            _viewModel.MaxPayout = IncrementalPayoutViewModel.DefaultValue;
            return ApplyOnScreenChanges(printer);
        }

        /// <summary>
        /// A returned limit of 0 is treated as a failed read. The error dialog is shown and
        /// `MaxPayout` keeps its previous value, so a limit actually stored as 0 cannot be shown.
        /// </summary>
        public override async Task<ScreenActionResult> Refresh(PhoenixPrinter printer)
        {
            if (printer == null) return ScreenActionResult.NoAction;
            var result = await printer.GetIncrementalPayoutLimitAsync();
            Logger.Info("GetPayout result: {0} ({1})", result, printer.LastQuerySummary.Summary);
            if (result == 0)
            {
                await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Error", "Failed to read payout limit. U31 Firmware is required.");
                return ScreenActionResult.Failure;
            }

            _viewModel.MaxPayout = result;
            return ScreenActionResult.Success;
        }
    }
}
