/*
 * Code-behind for a printer settings screen that reads a connected printer's feature support and
 * current settings into switches and combo boxes, then writes edited values back to the printer or
 * to a JSON file. Refresh clears every support flag and, for a non-null printer, calls
 * ReadPrinterSettings, which fetches the revision level once and derives each flag from
 * PhoenixBugMap before loading the matching control. ApplyOnScreenChanges reads the controls and
 * sends each setting through the public Set* helpers in a fixed order, where only a serial
 * configuration failure stops the sequence. The printer passed to Refresh is kept in MPrinter for
 * the clock buttons. SaveCurrentConfig merges the same control values into a configuration loaded
 * from a path and writes it back as JSON.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using PhoenixTools.Controls;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Phoenix;
using ToggleSwitch = MahApps.Metro.Controls.ToggleSwitch;

using Logger = NLog.Logger;
using NLog;
using ZenvoVo.Phoenix.GamingTicket;
using Newtonsoft.Json;
using System.IO;
using ZenvoVo.Drivers;
using ZenvoVo.Phoenix.Configuration;

namespace PhoenixTools.Views
{
    public partial class PrinterConfigScreen : BaseScreen,IGamingConfigHandler
    {
        /// <summary>
        /// One logger is shared by every instance of the screen.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built from the main window in the constructor and used only for the success message
        /// after applying settings.
        /// </summary>
        private readonly CustomDialogHelper _mDialoger;
        private ToolsModes _accessMode;

        /// <summary>
        /// These backing fields are what the Set* guards test, so a feature counts as unsupported
        /// until ReadPrinterSettings sets its flag, and Refresh clears all flags before each read.
        /// </summary>
        private bool _doubleHeightSupported;
        private bool _errorOutSupported;
        private bool _bluebirdModeSupported;
        private bool _shiftModeSupported;
        private bool _sentryDigitsSupported;
        private bool _twentyFourHourClockSupported;
        /// <summary>
        /// Loaded from the printer in ReadPrinterSettings, then sent back by ApplyOnScreenChanges
        /// and written to file by SaveCurrentConfig, with no switch in between.
        /// </summary>
        private int _numberOfSentryDigits;
        private bool _twentyFourHourClock;
        private bool _whitespaceTruncationSupported;
        private bool _minuteResolutionTimestampSupported;
        private bool _banillaSNLockSupported;
        /// <summary>
        /// Mirrored from the switch by BanillaSN_Changed; ApplyOnScreenChanges reads the switch
        /// itself rather than this field.
        /// </summary>
        private bool _banillaSNLocked;

        public PrinterConfigScreen()
        {
            // Must run first so that the named elements used below, rootItem and timestampListBox,
            // exist.
            InitializeComponent();
            var window = Application.Current.MainWindow as MetroWindow;
            _mDialoger = new CustomDialogHelper(window);


            // Default to About being shown
            ListBoxItem_MouseEnter(rootItem, null);
            ScreenTitle = "Config";
            // Keeps the timestamp row visible only while the revision supports it; because Refresh
            // sets the flag to false first, the row collapses during every refresh and reappears
            // only if the read sets it true.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(MinuteResolutionTimestampSupported))
                {
                    timestampListBox.Visibility = MinuteResolutionTimestampSupported
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            };
            // Binds XAML expressions to this screen's own properties, which is why each setter
            // below raises a change notification.
            DataContext = this;
        }

        private async void PrinterConfigScreen_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs after the screen loads and goes through the notifying AccessMode setter, so
            // bound elements update once the level arrives.
            AccessMode = await Authorizer.GetAccessLevel(true);
        }

        /// <summary>
        /// Synchronous unlike the other setters; a null printer or any exception from the clock
        /// write is reported as IllegalArgument, so callers cannot tell the two cases apart.
        /// </summary>
        public ReturnCode SetTime(PhoenixPrinter printer, DateTime time)
        {
            try
            {
                return printer?.WriteRTC(time) ?? ReturnCode.IllegalArgument;
            }
            catch
            {
                return ReturnCode.IllegalArgument;
            }
        }

        /// <summary>
        /// Only the printer is checked here; serial settings have no support flag.
        /// </summary>
        public async Task<ReturnCode> SetSerialConfig(PhoenixPrinter printer, SerialConfig config)
        {
            if (printer == null)
            {
                return ReturnCode.IllegalArgument;
            }
            return await printer.SetSerialConfigAsync(config);
        }

        public async Task<ReturnCode> SetFullESCPOSConfig(PhoenixPrinter printer, EscPosOptions config)
        {
            if (printer == null)
            {
                return ReturnCode.IllegalArgument;
            }
            return await printer.SetFullEscPosOptionsAsync(config);
        }

        /// <summary>
        /// Unlike the later setters it checks no support flag, so the request reaches the printer
        /// on any revision and the printer's reply decides the outcome.
        /// </summary>
        public async Task<ReturnCode> SetWhitespaceTruncation(PhoenixPrinter printer, bool enabled)
        {
            if (printer == null)
            {
                return ReturnCode.IllegalArgument;
            }
            return await printer.EnableWhitespaceTruncationAsync(enabled);
        }

        /// <summary>
        /// Returns IllegalArgument without contacting the printer when no refresh has marked
        /// bluebird mode as supported.
        /// </summary>
        public async Task<ReturnCode> SetBluebirdMode(PhoenixPrinter printer, bool enabled)
        {
            if (printer == null || !_bluebirdModeSupported)
            {
                return ReturnCode.IllegalArgument;
            }
            return await printer.SetBluebirdModeEnabledAsync(enabled);
        }

        /// <summary>
        /// The digit count is passed through unchecked, so any range rule is left to the printer.
        /// </summary>
        public async Task<ReturnCode> SetSentryDigits(PhoenixPrinter printer, int digits)
        {
            if (printer == null || !_sentryDigitsSupported)
            {
                return ReturnCode.IllegalArgument;
            }
            return await printer.SetNumberOfSentryDigitsAsync(digits);
        }

        public async Task<ReturnCode> SetTwentyFourHourClock(PhoenixPrinter printer, bool enable)
        {
            if (printer == null || !_twentyFourHourClockSupported)
            {
                return ReturnCode.IllegalArgument;
            }

            return await printer.SetTwentyFourHourClockAsync(enable);
        }

        public async Task<ReturnCode> SetMinuteResolutionTimestampEnabled(PhoenixPrinter printer, bool enable)
        {
            if (printer == null || !_minuteResolutionTimestampSupported)
            {
                return ReturnCode.IllegalArgument;
            }

            return await printer.SetMinuteResolutionTimestampEnabledAsync(enable);
        }

        /// <summary>
        /// The Banilla lock maps onto the printer's Quadavik lock call; its result becomes the
        /// final result of ApplyOnScreenChanges.
        /// </summary>
        public async Task<ReturnCode> SetBanillaSNLocked(PhoenixPrinter printer, bool enable)
        {
            if (printer == null || !_banillaSNLockSupported)
            {
                return ReturnCode.IllegalArgument;
            }

            return await printer.SetQuadavikSNLockedAsync(enable);
        }

        // Show default button
        public override bool ShowDefaultButton => true;

        // Show apply button
        public override bool ShowApplyButton => true;

        /// <summary>
        /// Notifies on every set, even when the value is unchanged.
        /// </summary>
        public ToolsModes AccessMode
        {
            get => _accessMode;
            set
            {
                _accessMode = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The support properties all notify on set; the constructor's handler reacts only to
        /// MinuteResolutionTimestampSupported, and other consumers are the bindings.
        /// </summary>
        public bool DoubleHeightSupported
        {
            get => _doubleHeightSupported;
            set
            {
                _doubleHeightSupported = value;
                NotifyPropertyChanged();
            }
        }

        public bool BluebirdModeSupported
        {
            get => _bluebirdModeSupported;
            set
            {
                _bluebirdModeSupported = value;
                NotifyPropertyChanged();
            }
        }

        public bool ShiftModeSupported
        {
            get => _shiftModeSupported;
            set
            {
                _shiftModeSupported = value;
                NotifyPropertyChanged();
            }
        }

        public bool SentryDigitsSupported
        {
            get => _sentryDigitsSupported;
            set
            {
                _sentryDigitsSupported = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored without validation; the value reaches the printer only when ApplyOnScreenChanges
        /// runs.
        /// </summary>
        public int NumberOfSentryDigits
        {
            get => _numberOfSentryDigits;
            set
            {
                _numberOfSentryDigits = value;
                NotifyPropertyChanged();
            }
        }

        public bool TwentyFourHourClockSupported
        {
            get => _twentyFourHourClockSupported;
            set
            {
                _twentyFourHourClockSupported = value;
                NotifyPropertyChanged();
            }
        }

        public bool TwentyFourHourClock
        {
            get => _twentyFourHourClock;
            set
            {
                _twentyFourHourClock = value;
                NotifyPropertyChanged();
            }
        }

        public bool WhitespaceTruncationSupported
        {
            get => _whitespaceTruncationSupported;
            set
            {
                _whitespaceTruncationSupported = value;
                NotifyPropertyChanged();
            }
        }

        public bool MinuteResolutionTimestampSupported
        {
            get => _minuteResolutionTimestampSupported;
            set
            {
                _minuteResolutionTimestampSupported = value;
                NotifyPropertyChanged();
            }
        }
        public bool BanillaSNLockSupported
        {
            get => _banillaSNLockSupported;
            set
            {
                _banillaSNLockSupported = value;
                NotifyPropertyChanged();
            }
        }
        public bool BanillaSNLocked
        {
            get => _banillaSNLocked;
            set
            {
                _banillaSNLocked = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Defaults are defined by the layout: every ComboBox in the visual tree goes to its first
        /// item and every ToggleButton is checked, then the result is applied to the printer at
        /// once, so reordering items in a combo changes the default.
        /// </summary>
        public override async Task<ScreenActionResult> ApplyDefaults(PhoenixPrinter printer)
        {
            var comboBoxes = TreeHelper.FindChildren<ComboBox>(this);
            foreach (var combo in comboBoxes)
            {
                combo.SelectedIndex = 0;
            }

            // Toggle on
            var toggleSwitches = TreeHelper.FindChildren<ToggleButton>(this);
            foreach (var toggle in toggleSwitches)
            {
                toggle.IsChecked = true;
            }

            return await ApplyOnScreenChanges(printer);
        }


        /// <summary>
        /// Returns Failure at once for a null printer and otherwise always attempts the serial
        /// configuration, which is the only step whose failure aborts.
        /// </summary>
        public override async Task<ScreenActionResult> ApplyOnScreenChanges(PhoenixPrinter printer)
        {
            if (printer == null)
            {
                return ScreenActionResult.Failure;
            }

            // Get values from combos on screen
            var baudrate = Enum.GetValues(typeof(BaudRates)).Cast<BaudRates>()
                .First(x => x.GetEnumName().Equals(cmbBaud.SelectedItem.ToString().TrimStart('B')));
            // Parity text is compared to the enum names exactly, with no trimming.
            var parity = Enum.GetValues(typeof(Parities)).Cast<Parities>()
                .First(x => x.GetEnumName().Equals(cmbParity.SelectedItem.ToString()));

            var config = new SerialConfig
            {
                BaudRate = baudrate,
                Parity = parity
            };

            // Get values from toggle switches
            var autocutEnabled = false;
            var ignoreLineFeeds = false;
            var ignoreCarriageReturn = false;
            // The switches say whether a character is honored while the ESC/POS options take
            // ignore flags, so both are inverted; autocut is passed as shown.
            ignoreCarriageReturn = !toggleCarriageReturn.IsOn;
            ignoreLineFeeds = !toggleLineFeed.IsOn;
            autocutEnabled = toggleAutoCut.IsOn;

            var whitespaceTruncationEnabled = toggleWhitespace.IsOn;
            // Whitespace truncation is not an ESC/POS flag - try it first
            var result = await SetWhitespaceTruncation(printer, whitespaceTruncationEnabled);
            if (result != ReturnCode.Success)
            {
                Logger.Warn("Failed to set whitespace truncation mode");
            }

            var escPosConfig = new EscPosOptions(autocutEnabled, ignoreLineFeeds, ignoreCarriageReturn);
            result = await SetFullESCPOSConfig(printer, escPosConfig);
            // Double height is sent only when the ESC/POS options were accepted and the revision
            // supports it; otherwise it is skipped silently.
            if (result == ReturnCode.Success && DoubleHeightSupported)
            {
                result = await printer.SetGlobalDoubleHeightEnabledAsync(toggleDoubleHeight.IsOn);
                if (result != ReturnCode.Success)
                {
                    Logger.Warn("Failed to set global double height option");
                }
            }

            // If this fails the method returns Failure before any optional step and before the
            // success dialog.
            result = await SetSerialConfig(printer, config);
            if (result != ReturnCode.Success)
            {
                return ScreenActionResult.Failure;
            }

            var bluebirdEnabled = toggleBluebird.IsOn;
            // When the revision lacks the feature the helper returns IllegalArgument, so this
            // warning is also logged for unsupported printers.
            result = await SetBluebirdMode(printer, bluebirdEnabled);
            if (result != ReturnCode.Success)
            {
                Logger.Warn("Toggle Bluebird mode failed with return code: {0}", result);
                // No need to error out, this is not a mandatory event.
            }

            // Sends the stored property value, the one loaded by ReadPrinterSettings unless
            // something set NumberOfSentryDigits since.
            result = await SetSentryDigits(printer, _numberOfSentryDigits);
            if (result != ReturnCode.Success)
            {
                Logger.Warn("Set Sentry Digits failed with return code: {0}", result);
                // No need to error out, this is not a mandatory event.
            }

            var twentyFourHourClockEnabled = toggleTwentyFourHourClock.IsOn;
            result = await SetTwentyFourHourClock(printer, twentyFourHourClockEnabled);
            if (result != ReturnCode.Success)
            {
                Logger.Warn("Set 24 Hour Clock failed with return code: {0}", result);
                // No need to error out, this is not a mandatory event.
            }
            var timestampEnabled = toggleTimestamp.IsOn;
            // Sent whether or not the timestamp row is visible; an unsupported revision yields
            // IllegalArgument and a logged warning.
            result = await SetMinuteResolutionTimestampEnabled(printer, timestampEnabled);
            if (result != ReturnCode.Success)
            {
                Logger.Warn("Set Minute Resolution Timestamp Enabled failed with return code: {0}", result);
                // No need to error out, this is not a mandatory event.
            }

            var banillaLocked = banillaSnToggle.IsOn;
            // Reads the switch directly; on revisions without the lock this returns
            // IllegalArgument, which the final expression ignores.
            result = await SetBanillaSNLocked(printer, banillaLocked);
            if (result != ReturnCode.Success)
            {
                Logger.Warn("Set Banilla SN Locked failed with return code: {0}", result);
            }

            await _mDialoger.ShowMessageAsync(MessageDialogStyle.Affirmative, "Success",
                "Successfully applied settings");

            
            // The returned result comes only from the Banilla SN lock step, and only where the
            // revision supports it. Earlier optional steps only log their failures, and the
            // success dialog above is shown either way.
            return result == ReturnCode.Success || !_banillaSNLockSupported ? ScreenActionResult.Success : ScreenActionResult.Failure;
        }

        /// <summary>
        /// Clearing every support flag first stops flags from an earlier printer from enabling
        /// calls on this one.
        /// </summary>
        public override async Task<ScreenActionResult> Refresh(PhoenixPrinter printer)
        {
            MPrinter = printer;

            DoubleHeightSupported = false;
            BluebirdModeSupported = false;
            ShiftModeSupported = false;
            SentryDigitsSupported = false;
            TwentyFourHourClockSupported = false;
            WhitespaceTruncationSupported = false;
            MinuteResolutionTimestampSupported = false;
            BanillaSNLockSupported = false;

            if (printer == null)
            {
                // With no printer the controls keep their previous values and only the support
                // flags are reset.
                return ScreenActionResult.NoAction;
            }

            return await ReadPrinterSettings(printer);
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Also reached from the constructor with rootItem as sender and null args.
            var item = sender as ListBoxItem;
            if (item == null)
            {
                return;
            }

            // Only the first TextBlock under the item is used, since both branches return; an item
            // with no TextBlock leaves the help text unchanged.
            foreach (var text in TreeHelper.FindChildren<TextBlock>(item))
            {
                try
                {
                    // A TextBlock without a Tag throws here, and that is caught and logged instead
                    // of changing the help text.
                    AboutBlock.Text = text.Tag.ToString();
                    return;
                }
                catch (Exception exp)
                {
                    Logger.Error("Failed to fetch help for {0}: {1}", item, exp.Message);
                    return;
                }
            }
        }

        

        /// <summary>
        /// Writes the current UTC time to MPrinter and asks for a reconnect only when the write
        /// reports success.
        /// </summary>
        private void SetToUtc_Click(object sender, RoutedEventArgs e)
        {
            if (SetTime(MPrinter, DateTime.UtcNow) == ReturnCode.Success)
            {
                RaiseReconnectRequest();
            }
        }

        /// <summary>
        /// Opens a clock picker child window whose Set action writes the chosen time and, on
        /// success, requests a reconnect.
        /// </summary>
        private async void SetTime_Click(object sender, RoutedEventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), new CustomRTCControl
            {
                ActionText = "Set",
                HandleActionClick = time =>
                {
                    if (SetTime(MPrinter, time) == ReturnCode.Success)
                    {
                        RaiseReconnectRequest();
                    }
                }
            });
        }

        private async Task<ScreenActionResult> ReadPrinterSettings(PhoenixPrinter printer)
        {
            // The revision level is read once and every support check below is derived from it.
            var revlev = await printer.GetRevlevAsync();

            DoubleHeightSupported = PhoenixBugMap.SupportDoubleHeightGetSet(revlev);
            // Each setting is read even when its flag is false; any result other than Enabled,
            // error codes included, shows the switch as off.
            var result = await printer.GetGlobalDoubleHeightEnabledAsync();
            toggleDoubleHeight.IsOn = result == ReturnCode.Enabled;

            BluebirdModeSupported = PhoenixBugMap.SupportsBluebirdMode(revlev);
            result = await printer.BluebirdModeEnabledAsync();
            toggleBluebird.IsOn = result == ReturnCode.Enabled;

            SentryDigitsSupported = PhoenixBugMap.SupportsSentryDigits(revlev);
            // Read regardless of SentryDigitsSupported, so an unsupported revision still stores
            // whatever count the printer returns.
            NumberOfSentryDigits = await printer.GetNumberOfSentryDigitsAsync();

            TwentyFourHourClockSupported = PhoenixBugMap.SupportsTwentyFourHourClock(revlev);
            toggleTwentyFourHourClock.IsOn = await printer.GetTwentyFourHourClockAsync();

            var config = await printer.GetSerialConfigAsync();
            // A null serial configuration leaves both combos on their earlier selection.
            if (config != null)
            {
                cmbBaud.SelectedValue = config.BaudRate;
                cmbParity.SelectedValue = config.Parity;
            }

            WhitespaceTruncationSupported = PhoenixBugMap.SupportsWhitespaceTruncation(revlev);
            result = await printer.GetWhitespaceTruncationEnabledAsync();
            toggleWhitespace.IsOn = result == ReturnCode.Enabled;

            MinuteResolutionTimestampSupported = PhoenixBugMap.SupportsMinuteResolutionTimestamp(revlev);
            result = await printer.GetMinuteResolutionTimestampEnabledAsync();
            toggleTimestamp.IsOn = result == ReturnCode.Enabled;

            // On revisions that cannot report ESC/POS options the three switches are forced on, so
            // applying without edits sends autocut enabled and ignore flags false for line feed
            // and carriage return.
            if (PhoenixBugMap.SupportsReadingEscPosOptions(revlev))
            {
                result = await printer.GetAutocutIsEnabledAsync();
                toggleAutoCut.IsOn = result == ReturnCode.Enabled;

                result = await printer.GetLineFeedHonoredAsync();
                toggleLineFeed.IsOn = result == ReturnCode.Enabled;

                result = await printer.GetCarriageReturnHonoredAsync();
                toggleCarriageReturn.IsOn = result == ReturnCode.Enabled;
            }
            else
            {
                // Just assume true since you can't read them
                toggleAutoCut.IsOn = true;
                toggleLineFeed.IsOn = true;
                toggleCarriageReturn.IsOn = true;
            }

            BanillaSNLockSupported = PhoenixBugMap.SupportsBanillaSNLock(revlev);

            // The lock state is read only when supported; otherwise the switch keeps whatever
            // value it had.
            if (BanillaSNLockSupported)
            {
                result = await printer.GetQuadavikSNLockedAsync();
                banillaSnToggle.IsOn = result == ReturnCode.Enabled;
            }
            

            // Success once all reads finish; the individual read results are not checked.
            return ScreenActionResult.Success;
        }

        /// <summary>
        /// Starts from the configuration loaded from the same path, so any field not assigned here
        /// keeps its loaded value, then overwrites that file with the merged JSON.
        /// </summary>
        public ReturnCode SaveCurrentConfig(string path)
        {
            var config = PHG.Load(path);
            var selectedBaud = cmbBaud.SelectedItem?.ToString();
            var selectedParity = cmbParity.SelectedItem?.ToString();

            // An empty combo selection returns UnknownError before anything is written.
            if (selectedBaud == null)
            {
                Logger.Error("Selected baud combobox is null");
                return ReturnCode.UnknownError;
            }

            if (selectedParity == null)
            {
                Logger.Error("Selected parity combobox is null");
                return ReturnCode.UnknownError;
            }

            // Same name matching as ApplyOnScreenChanges: leading B characters are stripped from
            // the baud text, and First throws if nothing matches.
            var baudrate = Enum.GetValues(typeof(BaudRates)).Cast<BaudRates>()
                .First(x => x.GetEnumName().Equals(selectedBaud.TrimStart('B')));
            var parity = Enum.GetValues(typeof(Parities)).Cast<Parities>()
                .First(x => x.GetEnumName().Equals(selectedParity));

            var whitespaceTruncation = toggleWhitespace.IsOn;
            var doubleHeight = toggleDoubleHeight.IsOn;
            var bluebird = toggleBluebird.IsOn;
            var timestampEnabled = toggleTimestamp.IsOn;

            // Escpos options
            var autocutEnabled = false;
            var ignoreLineFeeds = false;
            var ignoreCarriageReturn = false;
            // Same inversion as when applying: honored switches become ignore flags.
            ignoreCarriageReturn = !toggleCarriageReturn.IsOn;
            ignoreLineFeeds = !toggleLineFeed.IsOn;
            autocutEnabled = toggleAutoCut.IsOn;
            var escPosConfig = new EscPosOptions(autocutEnabled, ignoreLineFeeds, ignoreCarriageReturn);

            config.BaudRate = baudrate;
            config.SerialParity = parity;
            config.WhiteSpaceTruncation = whitespaceTruncation;
            config.DoubleHeightEnabled = doubleHeight;
            config.EscapePosConfiguration = escPosConfig;
            config.BluebirdMode = bluebird;
            config.SentryDigits = NumberOfSentryDigits;
            config.TwentyFourHourClock = toggleTwentyFourHourClock.IsOn;
            config.MinuteResolutionTimestampEnabled = timestampEnabled;

            // Only serialization and the file write are inside this try; an exception from the
            // load at the top is not caught here.
            try
            {
                var serialized = JsonConvert.SerializeObject(config);
                File.WriteAllText(path, serialized);
                return ReturnCode.Success;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to save config: {0}", e.Message);
                return ReturnCode.UnknownError;
            }
        }

        /// <summary>
        /// Mirrors the switch into BanillaSNLocked and shows a warning on every change; the cast
        /// assumes the sender is a ToggleSwitch.
        /// </summary>
        private void BanillaSN_Changed(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleSwitch).IsOn)
            {
                BanillaSNLocked = true;
            }
            else
            {
                BanillaSNLocked = false;
            }

            var dialog = new SafeProgressDialog
            {
                ExitButtonMessage = "Okay"
            };

            // Sets the exit button back to visible whenever the dialog raises its closed event.
            dialog.OnDialogClosed += (s, c) => ((SafeProgressDialog)s).ShowExitButton = true;
            dialog.ShowExitButton = true;
            dialog.Title = "Warning!!";
            dialog.Message = "Turning this on/off will require you "
                             + "to generate a new pairing code after applying.";
            // Not awaited, so the handler returns while the warning window is still open.
            ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), dialog);
        }
    }
}
