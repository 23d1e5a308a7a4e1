/*
 * Reads and writes a printer's Sentry payout parsing settings through a screen whose fields bind
 * to SentryScreenViewModel. Refresh checks the firmware revision and reads the base payout config.
 * Where the revision supports them, it also reads the multi-line config and the pre-keyword hiding
 * flag, and pushes each into the view model. ApplyOnScreenChanges goes the other way: it builds
 * configs from the view model and writes them in a fixed order (base payout, then multi-line and
 * dupe words, then the pre-keyword flag), stopping at the first failure. The support flags Refresh
 * sets on the view model decide which parts Apply and SaveCurrentConfig handle, so Refresh needs
 * to run first for those parts to be included. SaveCurrentConfig writes the same settings into a
 * PHG JSON file instead of the printer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Phoenix.GamingTicket;
using PhoenixTools.ViewModels;
using ZenvoVo.Phoenix;

namespace PhoenixTools.Views
{
    /// <summary>
    /// Interaction logic for SentryScreen.xaml
    /// </summary>
    public partial class SentryScreen : BaseScreen, IGamingConfigHandler
    {
        /// <summary>
        /// Shows every error and success message on this screen; built once in the constructor from
        /// the application's main window.
        /// </summary>
        private readonly CustomDialogHelper _mDialoger;
        private static readonly ILog Log = LogProvider.GetCurrentClassLogger();
        private SentryScreenViewModel _viewModel;

        public SentryScreen()
        {
            InitializeComponent();

            ScreenTitle = "Sentry";
            // The same instance is kept in _viewModel so code-behind can set flags on, and read
            // configs from, the object the XAML binds to.
            this.DataContext = _viewModel = new SentryScreenViewModel();
            // Each entry pairs a special with a Revlev, and the list is handed to the base screen
            // as the set this screen supports.
            SupportedSpecials = new List<(Specials Special, Revlev Revlev)>
            {
                (Specials.SEN2, new Revlev(1, 2)),
                (Specials.U33, new Revlev(1, 0)),
                (Specials.U34, new Revlev(1, 0)),
            };

            // The as-cast yields null when the main window is not a MetroWindow, and that null is
            // what the dialog helper then receives.
            var mainWindow = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;
            _mDialoger = new CustomDialogHelper(mainWindow);
            // Both buttons are shown, which lets the base screen trigger Refresh and
            // ApplyOnScreenChanges.
            ShowApplyButton = ShowRefreshButton = true;
        }

        /// <summary>
        /// Returns Failure after an error dialog when the printer is missing, its revision is too
        /// old, or a config read returns null. The view model's base config is only replaced at the
        /// end, after every read has succeeded.
        /// </summary>
        public override async Task<ScreenActionResult> Refresh(PhoenixPrinter printer)
        {
            Log.Debug("Attempting to read Sentry parsing configuration");
            // The null check comes first and short-circuits, so GetRevlevAsync is never called on
            // a null printer.
            if (printer == null || !PhoenixBugMap.SupportsSentryPayoutConfigParsing(await printer.GetRevlevAsync()))
            {
                await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                    "Error",
                    "Failed to read Sentry payout configuration. Sentry 2.0 v1.02+ firmware is required.");
                Log.Debug("Failed to read Sentry payout configuration. Sentry 2.0 v1.02+ firmware is required.");
                return ScreenActionResult.Failure;
            }

            var config = printer.GetSentryPayoutConfig();
            if (config == null)
            {
                await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                    "Error",
                    "Failed to read Sentry payout configuration. Sentry 2.0 v1.02+ firmware is required.");
                Log.Debug("Failed to read Sentry payout configuration. Sentry 2.0 v1.02+ firmware is required.");
                return ScreenActionResult.Failure;
            }

            // The revision is read again here, and the two support flags are stored on the view
            // model, where Apply and SaveCurrentConfig later consult them.
            var revlev = await printer.GetRevlevAsync();
            _viewModel.IsSentryConfig2Supported = PhoenixBugMap.SupportsSentryConfig2(revlev);
            _viewModel.IsSentryDupesConfig2Supported = PhoenixBugMap.SupportsSentryDupesConfig2(revlev);

            // When multi-line config is not supported, this block is skipped and the view model
            // keeps whatever multi-line values it already held.
            if (_viewModel.IsSentryConfig2Supported)
            {
                var configMulti = printer.GetSentryConfig2();
                if (configMulti == null)
                {
                    await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                        "Error",
                        "Failed to read Sentry multi-line configuration. Sentry 2.0 v1.14+ firmware is required.");
                    Log.Debug("Failed to read Sentry multi-line configuration. Sentry 2.0 v1.14+ firmware is required.");
                    return ScreenActionResult.Failure;
                }

                Log.Debug("MultilineConfiguration: " + configMulti);
                await _viewModel.UpdateMultilineConfiguration(configMulti);
            }

            // The hide flag is read from the printer only when supported; otherwise
            // HidePreSentryKey keeps its previous value and is not written on apply.
            _viewModel.IsHidePreSentryKeySupported = PhoenixBugMap.SupportsBanillaPreSentryKeyword(await printer.GetRevlevAsync());
            if (_viewModel.IsHidePreSentryKeySupported)
            {
                _viewModel.HidePreSentryKey = await printer.GetQuadavikPreKeywordEnabledAsync();
            }

            Log.Debug("SentryPayoutConfig: " + config);
            // Done last, so a failure in any earlier step leaves the displayed base config
            // unchanged.
            _viewModel.UpdateConfiguration(config);
            return ScreenActionResult.Success;
        }

        /// <summary>
        /// Writes in a fixed order and returns Failure at the first null config or non-Success
        /// write. Writes made before the failing one have already reached the printer, so a failure
        /// can leave the printer partly updated.
        /// </summary>
        public override async Task<ScreenActionResult> ApplyOnScreenChanges(PhoenixPrinter printer)
        {
            Log.Debug("Attempting to write Sentry parsing configuration");
            if (printer == null || !PhoenixBugMap.SupportsSentryPayoutConfigParsing(await printer.GetRevlevAsync()))
            {
                await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                    "Error",
                    "Failed to write Sentry payout configuration. Sentry 2.0 v1.02+ firmware is required.");
                Log.Error("Failed to write Sentry payout configuration. Sentry 2.0 v1.02+ firmware is required.");
                return ScreenActionResult.Failure;
            }

            // GetConfiguration returns null when the on-screen values cannot form a config, which
            // the message below ties to a keyword outside 1 to 16 ASCII characters.
            var config = _viewModel.GetConfiguration();
            if (config == null)
            {
                Log.Debug("Error: Null Configuration!");
                await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                    "Error",
                    "Error: Null Configuration! Please verify your keyword is 1 to 16 ASCII characters in length.");
                return ScreenActionResult.Failure;
            }

            Log.Debug("SentryPayoutConfig: " + config);
            // A failed write ends the apply here; otherwise the result is overwritten if the
            // multi-line write runs.
            var result = printer.SetSentryPayoutConfig(config);
            Log.Debug("SetSentryPayoutConfig returned: " + result);
            if (result != ReturnCode.Success)
            {
                await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                    "Error",
                    "Failed to write Sentry payout configuration: {0}", result);
                return ScreenActionResult.Failure;
            }

            // These flags come from the last Refresh; if none has run, they hold whatever value
            // the view model starts with.
            if (_viewModel.IsSentryConfig2Supported)
            {
                var configMulti = _viewModel.GetMultilineConfiguration();
                if (configMulti == null)
                {
                    Log.Debug("Error: Null Multiline Configuration!");
                    await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                        "Error",
                        "Error: Null Multiline Configuration! Please verify your keyword is 1 to 16 ASCII characters in length.");
                    return ScreenActionResult.Failure;
                }

                if (_viewModel.IsSentryDupesConfig2Supported)
                {
                    var dupesConfig = _viewModel.GetDupeWordsConfig();
                    if (dupesConfig == null)
                    {
                        Log.Debug("Error: Null Dupe Words Configuration!");
                        await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                            "Error",
                            "Error: Null Dupe Words Configuration! Please verify your keywords are 1 to 16 ASCII characters in length.");
                        return ScreenActionResult.Failure;
                    }

                    // The dupe-word settings are merged into the multi-line config, so the
                    // SetSentryConfig2 and SetSentryConfig2Dupes calls below write both.
                    configMulti = dupesConfig;
                }

                Log.Debug("SentryPayoutConfig: " + configMulti);
                // The multi-line write is skipped when the != comparison with the config read back
                // from the printer finds them equal, or when the pre-parsing key is the sixteen-X
                // string named in the message below.
                if (configMulti != printer.GetSentryConfig2() && configMulti.PreParsingKey != "XXXXXXXXXXXXXXXX")
                {
                    result = printer.SetSentryConfig2(configMulti);
                    // The dupes write runs only after SetSentryConfig2 succeeded, so result
                    // reports the first of the two calls that failed.
                    if (result == ReturnCode.Success && _viewModel.IsSentryDupesConfig2Supported) result = printer.SetSentryConfig2Dupes(configMulti);
                    Log.Debug("SetSentryConfig2 returned: " + result);

                    if (result != ReturnCode.Success)
                    {
                        await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                            "Error",
                            "Failed to write Multiline Configuration: {0}", result);
                        return ScreenActionResult.Failure;
                    }
                }
                else
                {
                    // This branch shows its message and then carries on, so the pre-keyword write
                    // and the success message below still run and Success is returned.
                    await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                        "Error",
                        "Failed to write Sentry Multiline Configuration, the configuration has not changed or the pre-parsing key is set to all X's.");
                }
            }

            if (_viewModel.IsHidePreSentryKeySupported)
            {
                // The value this call returns is not inspected, so the success message follows
                // regardless.
                await printer.SetQuadavikPreKeywordEnabledAsync(_viewModel.HidePreSentryKey);
            }

            await _mDialoger.ShowMessageAsync(MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative,
                    "Success",
                    "Sentry Payout Configuration was successfully updated."
                    );

            return ScreenActionResult.Success;
        }

        /// <summary>
        /// Merges the on-screen settings into the PHG file at path and writes it back over the same
        /// file. Returns IllegalArgument, leaving the file untouched, when a needed config cannot
        /// be built.
        /// </summary>
        public ReturnCode SaveCurrentConfig(string path)
        {
            // Load the current PHG
            var phg = ZenvoVo.Phoenix.Configuration.PHG.Load(path);

            // As in Apply, a configuration the view model cannot build (null) is not saved.
            phg.SentryPayoutConfiguration = _viewModel.GetConfiguration();
            if (phg.SentryPayoutConfiguration == null)
            {
                return ReturnCode.IllegalArgument;
            }

            // With dupe words supported, the dupe-words config already carries the multi-line
            // settings, so it alone is stored, matching what Apply writes to the printer.
            if (_viewModel.IsSentryConfig2Supported)
            {
                phg.MultilineParsingConfig = _viewModel.IsSentryDupesConfig2Supported
                    ? _viewModel.GetDupeWordsConfig()
                    : _viewModel.GetMultilineConfiguration();
                if (phg.MultilineParsingConfig == null)
                {
                    return ReturnCode.IllegalArgument;
                }
            }

            // When not supported, HideBanillaPreSentryKeyword keeps the value loaded from the
            // file.
            if (_viewModel.IsHidePreSentryKeySupported)
            {
                phg.HideBanillaPreSentryKeyword = _viewModel.HidePreSentryKey;
            }

            // Only serialization and the file write are guarded; an exception thrown by PHG.Load
            // above reaches the caller instead of becoming Fail.
            try
            {
                var content = Newtonsoft.Json.JsonConvert.SerializeObject(phg);
                System.IO.File.WriteAllText(path, content);

                return ReturnCode.Success;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save config: {0}", ex.Message);
                return ReturnCode.Fail;
            }
        }

        /// <summary>
        /// Asks the view model for a suggested keyword and stores it in the bound PreParsingKeyword
        /// property, so the text box updates through binding.
        /// </summary>
        private async void RefreshPreParsingKey_OnClick(object sender, RoutedEventArgs e)
        {
            var suggestion = await _viewModel.GetPreParsingKeywordSuggestion();
            _viewModel.PreParsingKeyword = suggestion;
        }
    }
}
