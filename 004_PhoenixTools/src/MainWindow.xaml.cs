/*
 * Main window of a WPF tool that finds a connected printer over serial, shows its firmware, serial
 * and calibration details, and hosts a set of tab screens that read and change the printer's
 * settings. The constructor builds the screens and a discovery agent. When the window loads it
 * starts discovery and reads the user's access level. When discovery completes, the window fills
 * in its bound properties, hides tabs the firmware does not support and refreshes the selected
 * tab. The tab buttons (Refresh, Apply, Defaults) all go through one semaphore, so only one
 * printer action runs at a time. Serial errors are gathered in a list and shown together in one
 * dialog.
 */
using AutoUpdaterDotNET;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using NLog;
using PhoenixTools.Controls;
using PhoenixTools.Properties;
using PhoenixTools.Views;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.IO;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Configuration;
using ZenvoVo.Phoenix.GamingTicket;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PhoenixTools
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, INotifyPropertyChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the dialog settings passed to most message boxes in this window, so they share one
        /// look.
        /// </summary>
        private readonly CustomDialogHelper _mDlgHelper;
        private bool _isBusy;
        private string _printerNow = string.Empty;
        private ToolsModes _accessMode;
        /// <summary>
        /// Shown until the first discovery pass replaces it with the firmware summary or the
        /// not-connected text.
        /// </summary>
        private string _currentFirmware = "Please wait...";
        private string _serialNumber;
        private string _calibrationNumber;
        private ObservableCollection<BaseScreen> _mControlScreens;

        /// <summary>
        /// Collects messages from serial errors and from discovery. DisplaySerialErrors shows them
        /// together and then empties the list.
        /// </summary>
        private readonly List<string> _errorMessages = new List<string>();
        /// <summary>
        /// Kept so the next update check can unsubscribe the previous handler from the library's
        /// static event before adding a new one.
        /// </summary>
        private AutoUpdater.CheckForUpdateEventHandler _checkForUpdateHandler;

        public MainWindow()
        {
            this.InitializeComponent();

            // Runs before the tab screens and the discovery agent are created below.
            ZenvoVo.Phoenix.Library.Init();

            this.RegisterTabView();

            DiscoveryAgent = new ExclusiveDiscovery();
            // Discovery reports back through these two events, not through a return value. A
            // completed scan leads to Discovery_OnProcessCompleted, and a port failure leads to
            // DiscoveryAgent_OnSerialErrorEvent.
            DiscoveryAgent.OnProcessCompleted += Discovery_OnProcessCompleted;
            DiscoveryAgent.OnSerialErrorEvent += DiscoveryAgent_OnSerialErrorEvent;

            // Appends Major.Minor.Build, so version 1.4.2 turns "Title" into "Title 1.4.2".
            // SetVersion later adds the mode name after this.
            Title = Title + $" {ApplicationInformation.ExecutingAssemblyVersion.Major}"
                    + $".{ApplicationInformation.ExecutingAssemblyVersion.Minor}"
                    + $".{ApplicationInformation.ExecutingAssemblyVersion.Build}";
            SerialSuppression = new SerialSuppressionEvent();

            _mDlgHelper = new CustomDialogHelper(this);

            // The XAML bindings resolve against this window's own properties, and each setter
            // raises PropertyChanged for them.
            DataContext = this;
        }


        /// <summary>
        /// Builds on the title as it is when called, which already carries the version suffix. For
        /// example, FactoryMode|CustomerMode appends only the factory name.
        /// </summary>
        private void SetVersion(ToolsModes mode)
        {
            string title = base.Title;
            // The flags are checked by priority: FactoryMode, then ServiceCenterMode, then CustomerMode.
            // Only one mode name is appended to the versioned title.
            if (mode.HasFlag(ToolsModes.FactoryMode))
            {
                Title = title + " " + ToolsModes.FactoryMode.GetEnumName();
            }
            else if (mode.HasFlag(ToolsModes.ServiceCenterMode))
            {
                Title = title + " " + ToolsModes.ServiceCenterMode.GetEnumName();
            }
            else if (mode.HasFlag(ToolsModes.CustomerMode))
            {
                Title = title + " " + ToolsModes.CustomerMode.GetEnumName();
            }
            else
            {
                Title = title;
            }
        }
        /// <summary>
        /// Restores the window if it is minimized or hidden, then activates it. Topmost is set and
        /// cleared right away to raise the window above others without leaving it always on top.
        /// </summary>
        public void BringToForeground()
        {
            if (this.WindowState == WindowState.Minimized || this.Visibility == Visibility.Hidden)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            }

            this.Activate();
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }

        /// <summary>
        /// Set by TabItemHost_SelectionChanged. It is the screen the Refresh, Apply and Defaults
        /// buttons act on, and it stays null until a tab is first selected.
        /// </summary>
        public BaseScreen SelectedScreen { get; set; }

        /// <summary>
        /// Screens can replace this object through OnSupressSerialErrorsRequested. The serial error
        /// handler reads whichever object is current.
        /// </summary>
        public SerialSuppressionEvent SerialSuppression { get; set; }

        public ToolsModes AccessMode
        {
            get => _accessMode;
            set
            {
                _accessMode = value;
                this.NotifyPropertyChanged(nameof(AccessMode));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyPropertyChanged("ShowFileLoader");
            }
        }

        public ExclusiveDiscovery DiscoveryAgent { get; private set; }

        public string CurrentFirmware
        {
            get => _currentFirmware;
            set
            {
                _currentFirmware = value; 
                NotifyPropertyChanged(nameof(CurrentFirmware));
            }
        }
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                NotifyPropertyChanged(nameof(SerialNumber));
            }
        }
        public string CalibrationNumber
        {
            get => _calibrationNumber;
            set
            {
                _calibrationNumber = value;
                NotifyPropertyChanged(nameof(CalibrationNumber));
            }
        }

        public string PrinterNow
        {
            get => _printerNow;
            private set
            {
                this._printerNow = value;
                this.NotifyPropertyChanged(nameof(PrinterNow));
            }
        }

        public SolidColorBrush StatusColor => null;

        public ObservableCollection<BaseScreen> ControlScreens
        {
            get => _mControlScreens;
            set
            {
                _mControlScreens = value;
                NotifyPropertyChanged(nameof(ControlScreens));
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a call from a worker thread blocks until the action
        /// has run on the UI thread. For an async void action it only waits until the first await.
        /// </summary>
        protected void DoOnUIThread(Action action)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(action);
                return;
            }
            action();
        }

        /// <summary>
        /// DateTime.MinValue means no time was read and gives an empty string. Otherwise the time
        /// uses 12-hour "hh:mm tt" format, so 00:30 prints as "12:30 AM".
        /// </summary>
        private static string MakePrinterTime(DateTime time, RTCFormat format)
        {
            if (time.Equals(DateTime.MinValue))
            {
                return "";
            }
            // ReadRTC already gives PM times as 12:00 or later (15:15 shows as "03:15 PM"), so this
            // shift acts only on a PM value below 12, which ReadRTC does not return.
            if (format == RTCFormat.PM && time.Hour < 12)
            {
                time = time.AddHours(12);
            }
            return $"Last Reported Printer Time: {time:MM/dd/yyyy hh:mm tt}";
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void DiscoverPrinter()
        {
            // Skips the call while a scan is already running, so repeated reconnect clicks do not
            // start overlapping scans.
            if (this.DiscoveryAgent.ConnectionState != ConnectionStates.Scanning)
            {
                this.DiscoveryAgent.Discover();
            }
        }

        /// <summary>
        /// Discovery runs in the background while the access level is fetched. If the security
        /// library is missing, AccessMode keeps its current value and the title gets no mode name.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DiscoverPrinter();
            // The menu handlers are attached here, once per window load.
            RegisterSerialControlBar();

            try
            {
                AccessMode = await Authorizer.GetAccessLevel(false);
                SetVersion(AccessMode);
            }
            catch (DllNotFoundException)
            {
                // no-op
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading security module: {0}", ex.Message);
            }

        }

        /// <summary>
        /// May be raised off the UI thread, so the work is marshalled through DoOnUIThread before
        /// it touches the list or the agent.
        /// </summary>
        private void DiscoveryAgent_OnSerialErrorEvent(object sender, IOErrorEventArgs e)
        {
            void ErrorHandler()
            {
                string msg = $"Please disconnect and reconnect Phoenix USB connection on port {e?.PortName}";
                // The message is only queued here. It appears when DisplaySerialErrors next runs,
                // for example at the end of a discovery pass.
                _errorMessages.Add(msg);
                Logger.Error(msg);
                // During bootloader recovery, or when a screen asks for suppression, the error is
                // recorded but the connection is left up.
                if (!this.SerialSuppression.SuppressErrors)
                {
                    this.DiscoveryAgent.SetDisconnected(false);
                }
            }

            DoOnUIThread(ErrorHandler);
        }

        private void Discovery_OnProcessCompleted(object sender, EventArgs e)
        {
            Logger.Info("Discovery process completed");
            // The local function is async void, so DoOnUIThread returns at its first await, and
            // the later steps finish on the UI thread once each awaited call completes.
            async void DiscoverDone()
            {
                var printer = this.DiscoveryAgent.Printer;
                if (printer == null)
                {
                    Logger.Info("Discovery printer is null");
                    this.CurrentFirmware = Properties.Resources.NOT_CONNECTED;
                    this.SerialNumber = string.Empty;
                    const string findPrinterNotes = "If your Phoenix is in USB Printer mode, flip dip switch 2 to the off position and reboot printer before using this tool.";
                    // Inserted at index 0 so this note comes first in the combined error dialog.
                    this._errorMessages.Insert(0, findPrinterNotes);
                }
                else if (printer.IsBootloader())
                {
                    // A printer in bootloader mode is disconnected from normal use and handed to
                    // the recovery window, which gets DiscoverPrinter as its callback to rescan
                    // afterwards.
                    this.DiscoveryAgent.SetDisconnected(false);
                    this.SerialSuppression.SuppressErrors = true;
                    var bootloaderRecovery = new BootloaderRecovery(this.DiscoveryAgent.CurrentPort, "Bootloader Mode", this.DiscoverPrinter);
                    // Awaited, so errors stay suppressed until the recovery window closes.
                    await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), bootloaderRecovery);
                    this.SerialSuppression.SuppressErrors = false;
                }
                else if (printer.LastQuerySummary != null)
                {
                    var fwinfo = printer.LastQuerySummary;
                    this.CurrentFirmware = fwinfo.Summary;
                    this.SerialNumber = fwinfo.SerialNumber;
                    if (string.IsNullOrEmpty(this.SerialNumber))
                    {
                        this.SerialNumber = "Not Supported";
                    }
                    // The calibration number is read only when the access level includes
                    // ServiceCenterMode. Otherwise CalibrationNumber is left unchanged.
                    var tools = await Authorizer.GetAccessLevel(false);
                    if (tools.HasFlag(ToolsModes.ServiceCenterMode))
                    {
                        var calibration = await printer.ReadSecurityNumberAsync();
                        this.CalibrationNumber = calibration.AdjustedString;
                    }
                    Logger.Info("Discovery printer is {0}, {1}", this.CurrentFirmware, this.SerialNumber);
                    try
                    {
                        // The clock is not read for this model, so PrinterNow keeps its earlier
                        // value for it.
                        if (await printer.GetModelAsync() != PhoenixModels.TI_1246_OEM)
                        {
                            this.PrinterNow = MakePrinterTime(await printer.ReadRTCAsync(), printer.RTCFormat);
                        }

                        // This sits inside the try, so a failure in GetModelAsync or ReadRTCAsync
                        // also skips tab filtering and leaves tab visibility as it was.
                        FilterTabsOnFirmwareInformation(fwinfo);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to query to device time: {0}", ex.Message);
                        this.PrinterNow = string.Empty;
                    }

                }

                DisplaySerialErrors();
                // Reloads the selected tab with whatever printer state discovery ended with. It
                // does nothing if no tab has been selected yet.
                DoOnUIThread(() => { this.btnRefresh_Click(this, null); });
            }

            DoOnUIThread(DiscoverDone);
        }

        public void DisplaySerialErrors()
        {
            if (_errorMessages.Count == 0)
            {
                return;
            }

            var errorMessagesBuilder = new StringBuilder();
            // Distinct keeps the first occurrence of each message in order, so the same port error
            // raised three times shows once.
            foreach (var errorMessage in _errorMessages.Distinct())
            {
                errorMessagesBuilder.AppendLine(errorMessage);
            }
            // The list is cleared before the dialog is shown, and the dialog is not awaited, so
            // errors raised while it is open start a new batch.
            _errorMessages.Clear();
            this.ShowMessageAsync("Information", errorMessagesBuilder.ToString(), MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
        }

        private void NotConnectedControl_Click(object sender, RoutedEventArgs e)
        {
            DiscoverPrinter();
        }

        private void Menu_OnShowLogs_Clicked(object sender, EventArgs e)
        {
            var phoenixToolsFolder = App.PhoenixToolsDirectory;
            if (!Directory.Exists(phoenixToolsFolder))
            {
                try
                {
                    Directory.CreateDirectory(phoenixToolsFolder);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to create logging directory! {0}", ex.Message);
                    return;
                }
            }

            // Starting a process on a folder path opens that folder through the shell.
            Process.Start(phoenixToolsFolder);
        }

        private async void Menu_OnAbout_Clicked(object sender, EventArgs e)
        {
            var libver = "Version: " + ZenvoVo.Phoenix.Library.Version;
            // CompileDate is shown with milliseconds, for example "Build Date: MM-dd-yyyy
            // 14:03:22:015".
            var uiver = $"Build Date: {ApplicationInformation.CompileDate:MM-dd-yyyy HH:mm:ss:fff}\nVersion: {ApplicationInformation.GetApplicationVersion()}";
            var aboutInfo = $"Core Build: {libver}" + $"\n\nUI Build: {uiver}";
            await _mDlgHelper.ShowMessageAsync(MessageDialogStyle.Affirmative, "About", aboutInfo);
        }

        private async void Menu_OnLicenses_Clicked(object sender, EventArgs e)
        {
            await this.ShowMessageAsync(Properties.Resources.STR_LICENSES, Properties.Resources.LICENSES);
        }

        private async void Menu_OnLoadConfig_Clicked(object sender, EventArgs e)
        {
            // Loading needs a live printer. Without one, the user is told so and no file dialog
            // opens.
            var printer = this.DiscoveryAgent.Printer;
            if (printer == null)
            {
                await this.ShowMessageAsync("Printer not found", "A printer must be connected in order to load a configuration.",
                    MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
                return;
            }

            var dlg = new OpenFileDialog
            {
                Filter = "Phoenix Config File (*.phg)|*.phg|Legacy Config Files (*.pts;*.g58)|*.pts;*.g58"
            };

            var result = dlg.ShowDialog();

            if (!result.HasValue || !result.Value)
            {
                return;
            }

            // PHG.Load reads only .phg files; legacy layouts go to the loader that reads them.
            if (!Path.GetExtension(dlg.FileName).Equals(".phg", StringComparison.OrdinalIgnoreCase))
            {
                // First() relies on a LayoutEditorScreen being in ControlScreens, which
                // RegisterTabView always provides.
                var loaded = ControlScreens.OfType<LayoutEditorScreen>().First().LoadConfigFromFile(dlg.FileName);
                await this.ShowMessageAsync(Properties.Resources.CONFIG_LOAD_TITLE, loaded == ReturnCode.OK ? Properties.Resources.CONFIG_MSG_LOAD_OKAY : Properties.Resources.CONFIG_MSG_LOAD_FMT_ERR,
                    MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
                return;
            }

            var config = PHG.Load(dlg.FileName);

            var configurationLoaderModal = new ConfigurationLoaderModal(printer, config);
            // Init is awaited before the modal is shown. Its return code decides whether the modal
            // opens or an error message appears.
            var code = await configurationLoaderModal.Init();
            // When the modal closes, the layout editor re-reads the same file so its view matches
            // what was loaded. The handler only runs if the modal was shown.
            configurationLoaderModal.Closing += (o, args) =>
            {
                //Update any controls affected by the loaded configuration
                var gamingTab = ControlScreens.OfType<LayoutEditorScreen>().FirstOrDefault();
                if (gamingTab != null)
                {
                    gamingTab.LoadConfigFromFile(dlg.FileName);
                }
            };

            if (code == ReturnCode.OK)
            {
                await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), configurationLoaderModal);
            }
            else
            {
                await this.ShowMessageAsync("Unable to load configuration file", "Please see log file for details.",
                    MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
            }
        }

        private async void Menu_OnSaveConfig_Clicked(object sender, EventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                Filter = "Phoenix Config File (*.phg)|*.phg",
                FileName = "my_phoenix_config"
            };

            var result = dlg.ShowDialog();

            if (!result.HasValue || !result.Value)
            {
                return;
            }

            // Starts as an out-of-range code, so if no screen handles configurations, the error
            // message shows with that value.
            var code = (ReturnCode)(-1);
            // Every configuration-handling screen writes to the same chosen file in turn. Only the
            // last screen's return code decides which message the user sees.
            foreach (var f in ControlScreens.OfType<IGamingConfigHandler>())
            {
                code = f.SaveCurrentConfig(dlg.FileName);
            }

            if (code == ReturnCode.OK)
            {
                await this.ShowMessageAsync(Properties.Resources.CONFIG_SAVE_TITLE,
                    Properties.Resources.CONFIG_MSG_SAVE_OKAY, MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
            }
            else
            {
                await this.ShowMessageAsync(Properties.Resources.CONFIG_ERR_TITLE, string.Format(Properties.Resources.CONFIG_MSG_SAVE_FMT_ERR, code.GetEnumName()), MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
            }
        }

        private async void Menu_OnDriverCheck_Clicked(object sender, EventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(this, new DriverHelperControl());
        }

        private async void Menu_OnHelp_Clicked(object sender, EventArgs e)
        {
            try
            {
                Process.Start(Properties.Resources.HELP_MANUAL);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "The following exception was thrown attempting to open the help manual: {0}", ex.Message);
                // Shown only when the shell could not open the manual resource.
                await this.ShowMessageAsync("There was a problem opening the help manual", "Please navigate to https://vendor.example/pdf/PhoenixToolsManual.pdf for further assistance.");
            }
        }

        private void Menu_OnReleaseNotes_Clicked(object sender, EventArgs e)
        {
            Process.Start(Properties.Resources.PHOENIX_WEB_PAGE);
        }

        private async void Menu_OnCheckForUpdates_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Mandatory is set to true before the check starts. The handler switches it to
                // false and turns on the skip button only when an update is actually offered.
                AutoUpdater.Mandatory = true;
                // The event is static, so the handler of an earlier click is removed first.
                AutoUpdater.CheckForUpdateEvent -= _checkForUpdateHandler;
                // Because a handler is subscribed, the library passes the check result here
                // instead of showing its own dialogs. A null args is logged and ignored.
                _checkForUpdateHandler = async (args) =>
                {
                    if (args == null)
                    {
                        Logger.Info("Received null args from autoupdater check");
                        return;
                    }

                    if (args.IsUpdateAvailable)
                    {
                        Logger.Info($"Installed version is older than latest version: {args.InstalledVersion} < {args.CurrentVersion}");
                        AutoUpdater.ShowSkipButton = true;
                        AutoUpdater.Mandatory = false;
                        AutoUpdater.ShowUpdateForm(args);
                    }
                    else
                    {
                        Logger.Info("No update available at this time");
                        await this.ShowMessageAsync(Properties.Resources.HELP_UP_TO_DATE, Properties.Resources.HELP_UPDATE_LATEST, MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
                    }

                    return;
                };
                AutoUpdater.CheckForUpdateEvent += _checkForUpdateHandler;

                // The check runs asynchronously. Its result arrives later through the handler
                // above, not from this call.
                AutoUpdater.Start(App.AutoUpdateUrl, null);
            }
            catch (Exception ex)
            {
                await this.ShowMessageAsync(Properties.Resources.ERROR, Properties.Resources.HELP_UPDATE_FAILURE, MessageDialogStyle.Affirmative, this._mDlgHelper.Settings);
            }
        }

        private void Menu_OnSettings_Clicked(object sender, EventArgs e)
        {
        }

        private void Menu_OnExit_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        private void Menu_OnReconnect_Click(object sender, EventArgs e)
        {
            DiscoverPrinter();
        }

        private void Menu_OnGhostMode_Clicked(object sender, bool enabled)
        {
            // Only changes the agent's state flag. No scan is started in either direction.
            this.DiscoveryAgent.ConnectionState = enabled ? ConnectionStates.GhostConnected : ConnectionStates.Offline;
        }

        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            var discovery = this.DiscoveryAgent;
            // The open printer connection is closed and disposed while a progress dialog shows.
            // With no printer, only the settings are saved.
            if (discovery.Printer != null)
            {
                var controller = await this.ShowProgressAsync(Properties.Resources.SHUTTIND_DOWN, Properties.Resources.ONE_MOMENT);
                discovery.Printer.Close();
                discovery.Printer.Dispose();
                await controller.CloseAsync();
            }

            Logger.Info("Saving screen dimensions of: {0}x{1}", Width, Height);
            // Persists the application settings, which include the window size logged just above.
            Settings.Default.Save();
            Logger.Info("### END LOG ###\n");
        }

        private void RegisterSerialControlBar()
        {
            this.Menu.OnExit_Clicked += this.Menu_OnExit_Clicked;
            this.Menu.OnReconnect_Click += this.Menu_OnReconnect_Click;
            this.Menu.OnSettings_Clicked += this.Menu_OnSettings_Clicked;
            this.Menu.OnReleaseNotes_Clicked += this.Menu_OnReleaseNotes_Clicked;
            this.Menu.OnHelp_Clicked += this.Menu_OnHelp_Clicked;
            this.Menu.OnCheckForUpdates_Clicked += this.Menu_OnCheckForUpdates_Clicked;
            this.Menu.OnAbout_Clicked += this.Menu_OnAbout_Clicked;
            this.Menu.OnLicenses_Clicked += this.Menu_OnLicenses_Clicked;
            this.Menu.OnShowLogs_Clicked += this.Menu_OnShowLogs_Clicked;
            this.Menu.OnSaveConfig_Clicked += this.Menu_OnSaveConfig_Clicked;
            this.Menu.OnLoadConfig_Clicked += this.Menu_OnLoadConfig_Clicked;
            this.Menu.OnDriverCheck_Clicked += this.Menu_OnDriverCheck_Clicked;
            this.Menu.OnGhostMode_Clicked += this.Menu_OnGhostMode_Clicked;
        }

        private void RegisterTabView()
        {
            // Defines the tab order. Every screen gets the same two event hookups in the loop
            // below.
            var screens = new ObservableCollection<BaseScreen>
            {
                new HomeScreen(),
                new LayoutEditorScreen(),
                new FlashUpdateScreen(),
                new PrinterConfigScreen(),
                new ReportsScreen(),
                new TestFunctionsScreen(),
                new IncrementalPayoutScreen(),
                new SentryScreen(),
            };
            
            foreach(var screen in screens)
            {
                // A screen's reconnect request is marshalled to the UI thread, because
                // DiscoverPrinter is otherwise only called from there.
                screen.OnReconnectRequested += (s, a) => DoOnUIThread(DiscoverPrinter);
                // The screen's object replaces the window's SerialSuppression object outright, so
                // the serial error handler then reads the flag the screen controls.
                screen.OnSupressSerialErrorsRequested += (s, a) => this.SerialSuppression = a;
            }

            ControlScreens = screens;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            var screen = this.SelectedScreen;
            if (screen != null)
            {
                this.HandleTabActionAsync("Defaults", screen.ApplyDefaults);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            var screen = this.SelectedScreen;
            if (screen != null)
            {
                // nameof gives the plain string "Refresh", which PrepareForAction uses only in its
                // log message.
                this.HandleTabActionAsync(nameof(screen.Refresh), screen.Refresh);
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            var screen = this.SelectedScreen;
            if (screen != null)
            {
                this.HandleTabActionAsync("Apply", screen.ApplyOnScreenChanges);
            }
        }

        private void TabItemHost_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from lists and combo boxes
            // inside a tab, so only changes raised by a TabControl switch screens.
            if (e.Source is TabControl && e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is BaseScreen screen)
                {
                    this.SelectedScreen = screen;
                    this.NotifyPropertyChanged(nameof(this.SelectedScreen));
                    // Switching tabs always refreshes the newly selected screen, which runs
                    // through the shared semaphore.
                    this.btnRefresh_Click(this, null);
                }
            }
        }

        /// <summary>
        /// Each screen ends up Hidden if it lists models and the printer's model is not among them.
        /// It is Visible if it lists no specials. Otherwise it is Visible only when one of its
        /// special entries matches this firmware.
        /// </summary>
        private void FilterTabsOnFirmwareInformation(FirmwareInformation firmwareInformation)
        {
            var model = firmwareInformation.Model;
            var revlev = firmwareInformation.RevLev;
            // The special is the first enum value, in declaration order, whose name appears in the
            // lowercased revlev text. If none appears, FirstOrDefault gives the enum's default
            // value.
            var lowercaseRevlevString = revlev.ToString().ToLower();
            var specials = Enum.GetValues(typeof(Specials)).Cast<Specials>().ToArray();
            var special = specials
                .FirstOrDefault(t => lowercaseRevlevString.Contains(t.GetEnumName().ToLower()));
            // A result of SEN2 gives way to a later match (U33, U34), as PhoenixBugMap decides.
            special = special == Specials.SEN2 ? PhoenixBugMap.GetSpecial(revlev) : special;

            foreach (var screen in this.ControlScreens)
            {
                // An empty SupportedModels list means the screen applies to every model.
                if (screen.SupportedModels.Count > 0
                    && !screen.SupportedModels.Contains(model))
                {
                    // A model mismatch uses Hidden, which keeps the tab's layout space, while a
                    // special mismatch below uses Collapsed.
                    screen.Visibility = Visibility.Hidden;
                }
                else if (screen.SupportedSpecials.Count == 0)
                {
                    screen.Visibility = Visibility.Visible;
                }
                else
                {
                    // An entry matches when its special equals the detected one and the revlev is
                    // at or above the entry's first version. Revlev.Invalid as the first version
                    // accepts any revlev. For example, a matching special with a revlev below its
                    // first version leaves the tab Collapsed.
                    var visibility = screen.SupportedSpecials
                            .Any(supported => supported.special == special &&
                                                (revlev >= supported.firstSupportedVersion ||
                                                 supported.firstSupportedVersion == Revlev.Invalid));
                    screen.Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        #region Synchronization cycle

        /// <summary>
        /// Allows one tab action at a time across Refresh, Apply and Defaults, including the
        /// refresh triggered by tab changes and by discovery.
        /// </summary>
        private readonly SemaphoreSlim _sync = new SemaphoreSlim(1);

        private async void HandleTabActionAsync(string fnName, Func<PhoenixPrinter, Task<ScreenActionResult>> fn)
        {
            // A request that arrives while another action is running is dropped, not queued. The
            // request is only logged at trace level.
            if (_sync.CurrentCount == 0)
            {
                Logger.Trace(">>@@@@@@@ No Handles available::Action Abort");
                return;
            }
            await _sync.WaitAsync();
            Logger.Trace(">>++++++++++++Action Sem acquired");
            try
            {
                var printer = PrepareForAction(fnName);
                // fn receives null when no printer is connected, so each screen action must handle
                // a null printer itself.
                await fn(printer);
            }
            finally
            {
                Logger.Trace("<<============Action sem released");
                // The release is in finally, so an exception from fn cannot leave the semaphore
                // held. The exception still escapes this async void method to the dispatcher.
                _sync.Release();
            }
        }

        /// <summary>
        /// Returns the discovery agent's current printer, or null after logging which action found
        /// none.
        /// </summary>
        private PhoenixPrinter PrepareForAction(string fnName)
        {
            var printer = this.DiscoveryAgent.Printer;
            if (printer != null)
            {
                return printer;
            }

            Logger.Error("!!!{0}::printer is null", fnName);
            return null;
        }
        #endregion
    }
}
