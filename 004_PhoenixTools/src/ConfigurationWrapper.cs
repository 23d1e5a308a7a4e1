/*
 * Turns printer configuration into string-only properties for read-only display. It fills them
 * either from an already-read PHG object or by querying a live PhoenixPrinter one feature at a
 * time. Both factory methods create a new wrapper and pass the two nested parsing configurations
 * to SetSentryConfig and SetSentryConfig2. Each helper writes either the formatted values or one
 * placeholder string into its whole group of properties. On the printer path, the Revlev is read
 * first, and PhoenixBugMap then decides for each feature whether to query it or to write a "Not
 * Supported" style placeholder.
 */
using System.Threading.Tasks;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Configuration;

namespace PhoenixTools;

/// <summary>
/// Flat wrapper around Phoenix configuration for UI binding as ReadOnly states, all values as strings
/// </summary>
public class ConfigurationWrapper
{
    /// <summary>
    /// Static, so a single logger is shared by every wrapper and by both static factory methods.
    /// </summary>
    protected static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    
    /// <summary>
    /// BaudRate and SerialParity hold the ToString text of the serial settings, or "Unknown" when
    /// the live serial query yields its default value.
    /// </summary>
    public string BaudRate { get; set; }
    public string SerialParity { get; set; }
    public string AutoCut { get; set; }
    public string LineFeed { get; set; }
    public string CarriageReturn { get; set; }
    public string DoubleHeightEnabled { get; set; }
    public string WhiteSpaceTruncation { get; set; }
    public string BluebirdMode { get; set; }
    public string TwentyFourHourClock { get; set; }
    public string SentryDigits { get; set; }

    /// <summary>
    /// These five are always written together by SetSentryConfig, so they show either five real
    /// values or the same placeholder five times.
    /// </summary>
    public string SentryCustomParsing { get; set; }
    public string SentryCaseSensitive { get; set; }
    public string SentryKeyword { get; set; }
    public string SentrySkip { get; set; }
    public string SentryLineNumber { get; set; }

    /// <summary>
    /// This group is written together by SetSentryConfig2 from a MultilineParsingConfig.
    /// </summary>
    public string PreParsingEnabled { get; set; }
    public string DuplicateKeyword1 { get; set; }
    public string DuplicateKeyword2 { get; set; }
    public string DuplicateKeyword3 { get; set; }
    public string DuplicateKeyword4 { get; set; }
    /// <summary>
    /// Filled from HideBanillaPreSentryKeyword on a PHG, or from GetQuadavikPreKeywordEnabledAsync
    /// on a live printer.
    /// </summary>
    public string HidePreParsingKeyIctFirstLine { get; set; }
    public string MinuteResolutionTimestampEnabled { get; set; }
    
    /// <summary>
    /// Create configuration wrapper from Phoenix printer configuration object. 
    /// </summary>
    /// <param name="phgConfiguration">Phoenix configuration from printer.</param>
    /// <returns>Configuration wrapper with data from printer config.</returns>
    public static ConfigurationWrapper Create(PHG phgConfiguration)
    {
        // No revision checks are made on this path, so every value is formatted as PHG holds it;
        // AutoCut, LineFeed and CarriageReturn are not assigned here and stay null.
        var config = new ConfigurationWrapper();
        config.BaudRate = phgConfiguration.BaudRate.ToString();
        config.SerialParity = phgConfiguration.SerialParity.ToString();
        config.DoubleHeightEnabled = phgConfiguration.DoubleHeightEnabled ? "Enabled" : "Disabled";
        config.WhiteSpaceTruncation = phgConfiguration.WhiteSpaceTruncation ? "Enabled" : "Disabled";
        config.BluebirdMode = phgConfiguration.BluebirdMode ? "Enabled" : "Disabled";
        config.TwentyFourHourClock = phgConfiguration.TwentyFourHourClock ? "Enabled" : "Disabled";
        config.SentryDigits = phgConfiguration.SentryDigits.ToString();
        config.HidePreParsingKeyIctFirstLine = phgConfiguration.HideBanillaPreSentryKeyword ? "Enabled" : "Disabled";
        config.MinuteResolutionTimestampEnabled = phgConfiguration.MinuteResolutionTimestampEnabled ? "Enabled" : "Disabled";
        
        // If PHG holds null sub-configurations, the helpers' default nullMessage of "" leaves
        // those property groups as empty strings rather than a placeholder.
        config.SetSentryConfig(phgConfiguration.SentryPayoutConfiguration);
        config.SetSentryConfig2(phgConfiguration.MultilineParsingConfig);
        return config;
    }


    /// <summary>
    /// Hit the specified Phoenix printer instance and create a configuration wrapper
    /// </summary>
    /// <param name="printer">Printer to hit for config.</param>
    /// <returns>New configuration wrapper if printer is non null, null otherwise.</returns>
    public static async Task<ConfigurationWrapper> Create(PhoenixPrinter printer)
    {
        if(printer == null)
        {
            // A null printer returns null instead of a wrapper, so callers must check the result.
            logger.Error("Unable to generate configuration wrapper from printer. Printer is null.");
            return null;
        }
        var revision = await printer.GetRevlevAsync();
        // Every later support check depends on the revision, so an invalid Revlev also returns
        // null with nothing queried.
        if(revision == Revlev.Invalid)
        {
            logger.Error("Unable to generate configuration wrapper from printer. Invalid Revlev queried.");
            return null;
        }


        // The wrapper is created only after both guards pass, so a non-null result always has a
        // valid revision behind it.
        var config = new ConfigurationWrapper();

        //White Space Truncation
        if(PhoenixBugMap.SupportsWhitespaceTruncation(revision))
        {
            var wsOn = await printer.GetWhitespaceTruncationEnabledAsync();
            // Only ReturnCode.Enabled shows as "Enabled"; any other code, including an error code,
            // shows as "Disabled".
            config.WhiteSpaceTruncation = wsOn == ZenvoVo.Core.ReturnCode.Enabled ? "Enabled" : "Disabled";
        }
        else
        {
            config.WhiteSpaceTruncation = "Not Supported";
        }

        //Double Height
        if(PhoenixBugMap.SupportDoubleHeightGetSet(revision))
        {
            var dblHt = await printer.GetGlobalDoubleHeightEnabledAsync();
            config.DoubleHeightEnabled = dblHt == ZenvoVo.Core.ReturnCode.Enabled ? "Enabled" : "Disabled";
        }
        else
        {
            config.DoubleHeightEnabled = "Not Supported";
        }

        //Bluebird mode
        if(PhoenixBugMap.SupportsBluebirdMode(revision))
        {
            var bb = await printer.BluebirdModeEnabledAsync();
            config.BluebirdMode = bb == ZenvoVo.Core.ReturnCode.Enabled ? "Enabled" : "Disabled";
        }
        else
        {
            config.BluebirdMode = "Not supported";
        }

        //Sentry Digits
        if(PhoenixBugMap.SupportsSentryDigits(revision))
        {
            var digits = await printer.GetNumberOfSentryDigitsAsync();
            config.SentryDigits = digits.ToString();
        }
        else
        {
            config.SentryDigits = "Not supported";
        }

        //24 Hour Clock
        if(PhoenixBugMap.SupportsTwentyFourHourClock(revision))
        {
            var twentyFourHourClock = await printer.GetTwentyFourHourClockAsync();
            // This query returns a bool rather than a ReturnCode, so it maps straight to the two
            // labels.
            config.TwentyFourHourClock = twentyFourHourClock ? "Enabled" : "Disabled";
        }
        else
        {
            config.TwentyFourHourClock = "Not supported";
        }

        //Get serial config
        var sc = await printer.GetSerialConfigAsync();
        // The serial query runs for every revision, with no PhoenixBugMap check.
        if (sc == default)
        {
            logger.Error("Unable to generate complete configuration wrapper from printer. Serial config query returned null.");
            config.BaudRate = "Unknown";
            config.SerialParity = "Unknown";
        }
        else
        {
            config.BaudRate = sc.BaudRate.ToString();
            config.SerialParity = sc.Parity.ToString();
        }
        
        if(PhoenixBugMap.SupportsSentryConfig2(revision))
        {
            //Get sentry config 2
            var cfg2 = printer.GetSentryConfig2();

            config.SetSentryConfig2(cfg2);
        }
        else
        {
            // An unsupported revision fills all five multiline fields with "Not Supported" through
            // the null branch of the helper.
            config.SetSentryConfig2(null, "Not Supported");
        }

        
        //Sentry payout config
        if(!PhoenixBugMap.SupportsSentryPayoutConfigParsing(revision))
        {
            // Returning here leaves HidePreParsingKeyIctFirstLine,
            // MinuteResolutionTimestampEnabled, AutoCut, LineFeed and CarriageReturn unassigned
            // (null), because their queries come later.
            config.SetSentryConfig(null, "Not Supported");
            //Sentry config cannot be parsed, skip the remaining queries
            return config;
        }
        
        var cfg = printer.GetSentryPayoutConfig();
        // A default result is logged, and all five sentry fields read "Unknown"; the remaining
        // queries still run.
        if (cfg == default)
        {
            logger.Error("Unable to generate complete configuration wrapper from printer. Payout config query returned null.");
            config.SetSentryConfig(null, "Unknown");
        }
        else
        {
            config.SetSentryConfig(cfg);
        }
        
        
        
        //Pre sentry keyword enabled
        if (PhoenixBugMap.SupportsBanillaPreSentryKeyword(revision))
        {
            var hideBanillaEnabled = await printer.GetQuadavikPreKeywordEnabledAsync();
            // This query also returns a bool, which is mapped directly.
            config.HidePreParsingKeyIctFirstLine = hideBanillaEnabled ? "Enabled" : "Disabled";
        }
        else
        {
            config.HidePreParsingKeyIctFirstLine = "Not Supported";
        }
        
        
        //Minute resolution timestamp
        if (PhoenixBugMap.SupportsMinuteResolutionTimestamp(revision))
        {
            var enabled = await printer.GetMinuteResolutionTimestampEnabledAsync();
            config.MinuteResolutionTimestampEnabled = enabled == ZenvoVo.Core.ReturnCode.Enabled ? "Enabled" : "Disabled";
        }
        else
        {
            config.MinuteResolutionTimestampEnabled = "Not Supported";
        }

        //Check if we support reading escPos options
        if (PhoenixBugMap.SupportsReadingEscPosOptions(revision))
        {
            // The three ESC/POS queries run one after another, each awaited in turn.
            var autocut = await printer.GetAutocutIsEnabledAsync();
            var lf = await printer.GetLineFeedHonoredAsync();
            var cr = await printer.GetCarriageReturnHonoredAsync();

            config.AutoCut = autocut == ZenvoVo.Core.ReturnCode.Enabled ? "Enabled" : "Disabled";
            config.LineFeed = lf == ZenvoVo.Core.ReturnCode.Enabled ? "Enabled" : "Disabled";
            config.CarriageReturn = cr == ZenvoVo.Core.ReturnCode.Enabled ? "Enabled" : "Disabled";
        }
        else
        {
            // When the revision cannot report these options, all three are shown as "Enabled"
            // rather than as a not-supported placeholder.
            config.AutoCut = "Enabled";
            config.LineFeed = "Enabled";
            config.CarriageReturn = "Enabled";
        }
        
        
        return config;
    }

    /// <summary>
    /// Writes the five sentry payout fields from cfg, or writes nullMessage into all five when cfg
    /// is default; for example, (null, "Unknown") sets every field to "Unknown".
    /// </summary>
    private void SetSentryConfig(SentryPayoutConfig cfg, string nullMessage = "")
    {
        if(cfg == default)
        {
            SentryCustomParsing = nullMessage;
            SentryCaseSensitive = nullMessage;
            SentryKeyword = nullMessage;
            SentrySkip = nullMessage;
            SentryLineNumber = nullMessage;
        }
        else
        {
            SentryCustomParsing = cfg.CustomParsingEnable ? "Enabled" : "Disabled";
            SentryCaseSensitive = cfg.CaseSensitive ? "Enabled" : "Disabled";
            // The keyword is copied as is, so a null keyword stays null here.
            SentryKeyword = cfg.Keyword;
            SentrySkip = cfg.NumberOfOccurrencesToSkip.ToString();
            SentryLineNumber = cfg.LineNumberToParseOn.ToString();
        }
    }

    /// <summary>
    /// Same pattern as SetSentryConfig, for the pre-parsing flag and the four duplicate keywords of
    /// a MultilineParsingConfig.
    /// </summary>
    private void SetSentryConfig2(MultilineParsingConfig cfg, string nullMessage = "")
    {
        if(cfg == default)
        {
            PreParsingEnabled = nullMessage;
            DuplicateKeyword1 = nullMessage;
            DuplicateKeyword2 = nullMessage;
            DuplicateKeyword3 = nullMessage;
            DuplicateKeyword4 = nullMessage;
        }
        else
        {
            PreParsingEnabled = cfg.PreParsingEnabled ? "Enabled" : "Disabled";
            DuplicateKeyword1 = cfg.DuplicateKey1;
            DuplicateKeyword2 = cfg.DuplicateKey2;
            DuplicateKeyword3 = cfg.DuplicateKey3;
            DuplicateKeyword4 = cfg.DuplicateKey4;
        }
    }
}
