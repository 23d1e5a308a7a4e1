/*
 * Shows a loaded configuration file next to the settings read back from a connected printer, and
 * writes the file's settings to that printer on request. Init must be awaited after construction.
 * It reads both sides into ConfigurationWrapper objects, fills the two comparison collections row
 * by row, and lists the file's ESC/POS options. Save_OnClick checks the printer's revision and
 * writes tickets, logos, ESC/POS, serial and revision-gated settings. It then re-reads the printer
 * and rebuilds the comparison. IsBusy and LogosSaved raise PropertyChanged so the bound view can
 * follow the save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Imaging;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Configuration;
using ZenvoVo.Phoenix.GamingTicket;
using PhoenixTools.Properties;

namespace PhoenixTools.Controls;

public partial class ConfigurationLoaderModal : ChildWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Shared by all instances. Init and CompareConfigurations log their failures here and return a
    /// ReturnCode instead of throwing.
    /// </summary>
    protected static Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Backing field for LogosSaved. It stays false until a save completes both the ticket writes
    /// and the logo writes.
    /// </summary>
    private bool _logosSaved;
    /// <summary>
    /// Printer that Init reads from and Save_OnClick writes to. Init and RevisionCheck check it for
    /// null before any use.
    /// </summary>
    private readonly PhoenixPrinter _printer;

    /// <summary>
    /// Only stores its inputs and creates the bound collections. Nothing is read from the printer
    /// until Init is awaited.
    /// </summary>
    public ConfigurationLoaderModal(PhoenixPrinter printer, PHG loadedConfiguration)
    {
        InitializeComponent();

        _printer            = printer;
        LoadedConfiguration = loadedConfiguration;
        Title               = $"Configuration Loader - File Version {LoadedConfiguration.Version}";

        // The collections are created before DataContext is set, so the bindings attach to these
        // instances. Later Clear and Add calls reach the view through ObservableCollection change
        // notifications.
        GeneralPrintConfigurationFields = new ObservableCollection<ConfigurationFieldRow>();
        SentryConfigurationFields = new ObservableCollection<ConfigurationFieldRow>();
        EscPosWrites = new ObservableCollection<ConfigurationTasksRow>();

        DataContext = this;
    }


    /// <summary>
    /// The parsed file whose values are shown and written. Save_OnClick modifies its SourceLogos
    /// entries.
    /// </summary>
    public PHG LoadedConfiguration { get; }

    private bool _isBusy;

    /// <summary>
    /// True while Save_OnClick writes to the printer, and set back to false once the post-save
    /// comparison has been rebuilt.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            NotifyPropertyChanged("IsBusy");
        }
    }

    /// <summary>
    /// One line of the ESC/POS list. It holds the file's value as text and whether the last save
    /// wrote it successfully.
    /// </summary>
    public class ConfigurationTasksRow
    {
        public string SettingName { get; set; }
        public string ConfigurationValue { get; set; }
        public bool HasBeenSaved { get; set; }
    }

    /// <summary>
    /// One comparison line holding the file's value and the printer's value for a setting, both as
    /// strings.
    /// </summary>
    public class ConfigurationFieldRow
    {
        public ConfigurationFieldRow(string fieldName, string configurationValue, string printerValue)
        {
            FieldName          = fieldName;
            ConfigurationValue = configurationValue;
            PrinterValue       = printerValue;
            // Null and empty count as the same value, so a setting missing on one side and blank
            // on the other still matches. For example, (null, "") gives true, ("9600", "9600")
            // gives true, and ("9600", "19200") gives false.
            AreEqual           = configurationValue == printerValue ||
                                 (string.IsNullOrEmpty(configurationValue) &&
                                  string.IsNullOrEmpty(printerValue));
        }

        public string FieldName { get; set; }

        public string ConfigurationValue { get; set; }

        public string PrinterValue { get; set; }

        public bool AreEqual { get; set; }
    }

    /// <summary>
    /// Reports whether the last save wrote every ticket and then the three logos. A ticket failure
    /// also leaves it false, because the logo step is then skipped.
    /// </summary>
    public bool LogosSaved
    {
        get => _logosSaved;
        set
        {
            _logosSaved = value;
            NotifyPropertyChanged("LogosSaved");
        }
    }

    public ObservableCollection<ConfigurationTasksRow> EscPosWrites { get; }
    public ObservableCollection<ConfigurationFieldRow> GeneralPrintConfigurationFields { get; }
    public ObservableCollection<ConfigurationFieldRow> SentryConfigurationFields { get; }

    /// <summary>
    /// Rebuilds both comparison lists from scratch. Because they are cleared first, a null input
    /// leaves them empty and returns NullPtrError rather than keeping stale rows.
    /// </summary>
    private ReturnCode CompareConfigurations(ConfigurationWrapper configFile, ConfigurationWrapper printerConfig)
    {
        GeneralPrintConfigurationFields.Clear();
        SentryConfigurationFields.Clear();

        if (configFile == null)
        {
            logger.Error("File configuration is null. Aborting comparison.");
            return ReturnCode.NullPtrError;
        }

        if (printerConfig == null)
        {
            logger.Error("Printer configuration is null. Aborting comparison.");
            return ReturnCode.NullPtrError;
        }

        //General Printer Configurations
        GeneralPrintConfigurationFields.Add(new ConfigurationFieldRow("Baud Rate", configFile.BaudRate, printerConfig.BaudRate));
        GeneralPrintConfigurationFields.Add(new ConfigurationFieldRow("Serial Parity", configFile.SerialParity,                 printerConfig.SerialParity));
        GeneralPrintConfigurationFields.Add(new ConfigurationFieldRow("Double Height", configFile.DoubleHeightEnabled,           printerConfig.DoubleHeightEnabled));
        GeneralPrintConfigurationFields.Add(new ConfigurationFieldRow("Whitespace Truncation", configFile.WhiteSpaceTruncation,               printerConfig.WhiteSpaceTruncation));
        GeneralPrintConfigurationFields.Add(new ConfigurationFieldRow("Bluebird Mode", configFile.BluebirdMode,                               printerConfig.BluebirdMode));

        //Sentry Configurations
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Twenty Four Hour Clock", configFile.TwentyFourHourClock,                          printerConfig.TwentyFourHourClock));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Custom Parsing", configFile.SentryCustomParsing,                                  printerConfig.SentryCustomParsing));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Case Sensitive", configFile.SentryCaseSensitive,                                  printerConfig.SentryCaseSensitive));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Keyword", configFile.SentryKeyword,                                               printerConfig.SentryKeyword));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Skip Occurrences", configFile.SentrySkip,                                         printerConfig.SentrySkip));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Exact Line Number", configFile.SentryLineNumber,                                  printerConfig.SentryLineNumber));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Number of Sentry Digits", configFile.SentryDigits,                                printerConfig.SentryDigits));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Multiline Parsing", configFile.PreParsingEnabled,                                 printerConfig.PreParsingEnabled));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Duplicate Keyword1", configFile.DuplicateKeyword1,                                printerConfig.DuplicateKeyword1));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Duplicate Keyword2", configFile.DuplicateKeyword2,                                printerConfig.DuplicateKeyword2));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Duplicate Keyword3", configFile.DuplicateKeyword3,                                printerConfig.DuplicateKeyword3));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Duplicate Keyword4", configFile.DuplicateKeyword4,                                printerConfig.DuplicateKeyword4));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Hide Pre-parsing Key in First Line", configFile.HidePreParsingKeyIctFirstLine, printerConfig.HidePreParsingKeyIctFirstLine));
        SentryConfigurationFields.Add(new ConfigurationFieldRow("Minute Resolution Timestamp", configFile.MinuteResolutionTimestampEnabled,    printerConfig.MinuteResolutionTimestampEnabled));

        // Reaching here means every row was added. Whether each setting matches is decided inside
        // ConfigurationFieldRow, not by this return code.
        return ReturnCode.OK;
    }


    /// <summary>
    /// Rebuilds the ESC/POS list from the loaded file, not from the printer. The saved argument
    /// marks every row as written, and it is passed as true only after SetFullEscPosOptionsAsync
    /// returns OK.
    /// </summary>
    public void UpdateEscPosOptions(bool saved = false)
    {
        EscPosWrites.Clear();

        EscPosWrites.Add(new ConfigurationTasksRow
        {
            SettingName        = "Autocut Enabled",
            ConfigurationValue = LoadedConfiguration.EscapePosConfiguration.IsAutocutEnabled ? "Enabled" : "Disabled",
            HasBeenSaved       = saved
        });

        // The value is inverted for display: IgnoreLineFeeds false is shown as "Enabled" and true
        // as "Disabled". The carriage return row below works the same way.
        EscPosWrites.Add(new ConfigurationTasksRow
        {
            SettingName        = "Line Feed Honored Tickets",
            ConfigurationValue = !LoadedConfiguration.EscapePosConfiguration.IgnoreLineFeeds ? "Enabled" : "Disabled",
            HasBeenSaved       = saved
        });

        EscPosWrites.Add(new ConfigurationTasksRow
        {
            SettingName        = "Carriage Return Honored",
            ConfigurationValue = !LoadedConfiguration.EscapePosConfiguration.IgnoreCarriageReturn ? "Enabled" : "Disabled",
            HasBeenSaved       = saved
        });
    }

    /// <summary>
    /// Returns GeneralError when the printer is missing, when its wrapper comes back null, or when
    /// the comparison fails. In each of those cases the ESC/POS list is left unfilled.
    /// </summary>
    public async Task<ReturnCode> Init()
    {
        if (_printer == null)
        {
            logger.Error("Failed to Init() ConfigurationLoaderModal. Printer is null.");
            return ReturnCode.GeneralError;
        }

        // The file side is built synchronously from the parsed data, while the printer-side
        // overload has to be awaited.
        var fileConfig    = ConfigurationWrapper.Create(LoadedConfiguration);
        var printerConfig = await ConfigurationWrapper.Create(_printer);
        if (printerConfig == null) return ReturnCode.GeneralError;

        var comparisonResult = CompareConfigurations(fileConfig, printerConfig);
        if (comparisonResult != ReturnCode.OK)
        {
            logger.Error("Configuration comparison failed with ReturnCode {rc}", comparisonResult);
            return ReturnCode.GeneralError;
        }

        // Filled without the saved flag, so every row starts out as not yet written.
        UpdateEscPosOptions();

        return ReturnCode.OK;
    }

    /// <summary>
    /// Stops before touching the printer when no usable revision is read, and that revision then
    /// gates the optional settings below. The steps run in sequence, and each later write goes
    /// ahead regardless of earlier results, except that a failed ticket write skips the logo step.
    /// </summary>
    private async void Save_OnClick(object sender, RoutedEventArgs e)
    {
        var revision = await RevisionCheck();
        if (revision == null)
        {
            return;
        }

        // Set only after the revision check, so a failed check returns without ever marking the
        // view busy.
        IsBusy = true;

        var logosSaved = true;
        // Tickets are written in file order, and the loop stops at the first one that does not
        // return OK.
        foreach (var ticket in LoadedConfiguration.Tickets)
        {
            var ticketWriteResult = await _printer.WriteTicketSetupAsync(ticket);
            if (ticketWriteResult != ReturnCode.OK)
            {
                logosSaved = false;
                break;
            }
        }

        try
        {
            if (logosSaved)
            {
                // The three logo paths come from the application settings. The file must carry
                // exactly three bitmaps and three SourceLogos entries, matched by index, or the
                // logo step counts as failed.
                var logosToSave = new List<string>
                {
                    Settings.Default.LAST_LOGO_1,
                    Settings.Default.LAST_LOGO_2,
                    Settings.Default.LAST_LOGO_3
                };

                if (LoadedConfiguration?.Bitmaps?.Count == logosToSave.Count &&
                    LoadedConfiguration?.SourceLogos?.Count == logosToSave.Count)
                {
                    for (var i = 0; i < logosToSave.Count; i++)
                    {
                        var logo     = LoadedConfiguration.Bitmaps[i];
                        var savePath = logosToSave[i];
                        // Each bitmap is written to disk at its settings path. SourceLogos is then
                        // repointed to that path, so the in-memory file refers to the saved copy.
                        logo.Save(savePath);
                        LoadedConfiguration.SourceLogos[i] = savePath;
                    }

                    // The printer receives the paths of the files just saved rather than the
                    // bitmaps themselves.
                    var logoWriteSuccess = await _printer.WriteBitmapAsync(null, logosToSave.ToArray());
                    logosSaved = logoWriteSuccess == ReturnCode.OK;
                }
                else
                {
                    logosSaved = false;
                }
            }
        }
        catch (Exception exception)
        {
            // An exception from saving the files or from the printer write only marks the logos as
            // not saved. Execution continues, and the remaining settings are still written.
            logosSaved = false;
            logger.Error("Failed to save logos due to the following exception: {exception}", exception);
        }

        // Published once, after both the ticket and logo steps, so the view sees a single final
        // value.
        LogosSaved = logosSaved;

        var escPosOptions = LoadedConfiguration.EscapePosConfiguration;
        // The file stores ignore flags, which are what the line feed and carriage return
        // positions take.
        var result = await _printer.SetFullEscPosOptionsAsync(new EscPosOptions(escPosOptions.IsAutocutEnabled, escPosOptions.IgnoreLineFeeds, escPosOptions.IgnoreCarriageReturn));
        // Only an OK result marks the ESC/POS rows as saved. Otherwise they keep the state from
        // their last update.
        if (result == ReturnCode.OK)
        {
            UpdateEscPosOptions(true);
        }

        // Baud rate and parity are sent for every revision, without any feature check.
        await _printer.SetSerialConfigAsync(new SerialConfig
        {
            BaudRate = LoadedConfiguration.BaudRate,
            Parity   = LoadedConfiguration.SerialParity
        });

        // Each following setting is sent only when PhoenixBugMap reports that the revision read
        // earlier supports it. Skipped settings are not logged, and the printer keeps whatever
        // value it already had.
        if (PhoenixBugMap.SupportDoubleHeightGetSet(revision))
        {
            await _printer.SetGlobalDoubleHeightEnabledAsync(LoadedConfiguration.DoubleHeightEnabled);
        }

        if (PhoenixBugMap.SupportsWhitespaceTruncation(revision))
        {
            await _printer.EnableWhitespaceTruncationAsync(LoadedConfiguration.WhiteSpaceTruncation);
        }

        if (PhoenixBugMap.SupportsBluebirdMode(revision))
        {
            await _printer.SetBluebirdModeEnabledAsync(LoadedConfiguration.BluebirdMode);
        }

        if (PhoenixBugMap.SupportsSentryDigits(revision))
        {
            await _printer.SetNumberOfSentryDigitsAsync(LoadedConfiguration.SentryDigits);
        }

        if (PhoenixBugMap.SupportsSentryPayoutConfigParsing(revision))
        {
            // Unlike its neighbours, this call and the SetSentryConfig2 calls are not awaited.
            _printer.SetSentryPayoutConfig(LoadedConfiguration.SentryPayoutConfiguration);
        }

        if (PhoenixBugMap.SupportsTwentyFourHourClock(revision))
        {
            await _printer.SetTwentyFourHourClockAsync(LoadedConfiguration.TwentyFourHourClock);
        }

        if (PhoenixBugMap.SupportsSentryConfig2(revision))
        {
            _printer.SetSentryConfig2(LoadedConfiguration.MultilineParsingConfig);
            // The duplicate keyword settings are tried only on revisions that also passed the
            // SentryConfig2 check.
            if (PhoenixBugMap.SupportsSentryDupesConfig2(revision))
            {
                _printer.SetSentryConfig2Dupes(LoadedConfiguration.MultilineParsingConfig);
            }
        }

        if (PhoenixBugMap.SupportsBanillaPreSentryKeyword(revision))
        {
            await _printer.SetQuadavikPreKeywordEnabledAsync(LoadedConfiguration.HideBanillaPreSentryKeyword);
        }

        if (PhoenixBugMap.SupportsMinuteResolutionTimestamp(revision))
        {
            await _printer.SetMinuteResolutionTimestampEnabledAsync(LoadedConfiguration.MinuteResolutionTimestampEnabled);
        }

        // Reads the printer again after all the writes, so the comparison grids show what it now
        // reports rather than what was sent.
        var fileConfig    = ConfigurationWrapper.Create(LoadedConfiguration);
        var printerConfig = await ConfigurationWrapper.Create(_printer);
        CompareConfigurations(fileConfig, printerConfig);

        IsBusy = false;
    }

    /// <summary>
    /// Returns the printer's revision. When there is no printer or it answers Revlev.Invalid, it
    /// logs, shows an error dialog and returns null, so Save_OnClick stops.
    /// </summary>
    private async Task<Revlev> RevisionCheck()
    {
        // Dialogs are shown on the application's main window as a MetroWindow, styled by the
        // custom dialog resource dictionary.
        var window = Application.Current.MainWindow as MetroWindow;
        var settings = new MetroDialogSettings
        {
            CustomResourceDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/PhoenixTools;component/Themes/CustomDialog.xaml") }
        };

        if (_printer == null)
        {
            logger.Error("Failed to save configuration, printer is null.");
            await DialogManager.ShowMessageAsync(window, "Failed to save configuration", "Unable to communicate with printer.", MessageDialogStyle.Affirmative, settings);
            return null;
        }

        var revision = await _printer.GetRevlevAsync();
        if (revision == Revlev.Invalid)
        {
            logger.Error("Failed to save configuration, revision returned null.");
            await DialogManager.ShowMessageAsync(window, "Failed to save configuration", "Unable to communicate with printer.", MessageDialogStyle.Affirmative, settings);
            return null;
        }

        return revision;
    }

    //Close
    private void Close_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Property names are passed as literal strings and must match the property names exactly, or
    /// bound views will not update.
    /// </summary>
    protected void NotifyPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
