/*
 * Holds the editable state of a sentry payout parsing screen and converts it to and from
 * SentryPayoutConfig and MultilineParsingConfig objects. UpdateConfiguration and
 * UpdateMultilineConfiguration load a config into the bound properties. GetConfiguration,
 * GetMultilineConfiguration and GetDupeWordsConfig build configs back from the backing fields,
 * returning null when construction throws ArgumentException. The parsing mode decides which fields
 * go into the payout config. Turning pre-parsing on with no keyword fetches a suggested keyword
 * over HTTP, and a failed fetch yields an empty string.
 */
using NLog;
using ZenvoVo.Phoenix;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PhoenixTools.ViewModels
{
    class SentryScreenViewModel : BaseViewModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private SentryParsingMode _mode;
        private bool _caseSensitive;
        private int _numberOfOccurrencesToSkip;
        /// <summary>
        /// Starts at 1, the same value the Mode setter writes whenever Exact is chosen.
        /// </summary>
        private int _lineNumberToParseOn = 1;
        private int _sentryDigits = 6;
        private string _keyword;
        
        private bool _showSentryDigits;
        private bool _isSentryConfig2Supported;
        private bool _isSentryDupesConfig2Supported;

        // multiline parsing
        private bool _preParsingEnabled;
        private string _preParsingKeyword;
        private string _duplicateKeyword1;
        private string _duplicateKeyword2;
        private string _duplicateKeyword3;
        private string _duplicateKeyword4;

        /// <summary>
        /// Update configuration to the values found in the given config.
        /// </summary>
        /// <param name="config">config.</param>
        public void UpdateConfiguration(SentryPayoutConfig config)
        {
            // A missing config, or one with custom parsing off, maps to Standard. With custom
            // parsing on, a positive skip count wins over a line number. If both are zero, Mode
            // keeps whatever value it already had.
            if (config == null || !config.CustomParsingEnable)
            {
                Mode = SentryParsingMode.Standard;
            }
            else
            {
                if (config.NumberOfOccurrencesToSkip > 0)
                {
                    Mode = SentryParsingMode.Skip;
                }
                else if (config.LineNumberToParseOn > 0)
                {
                    Mode = SentryParsingMode.Exact;
                }
            }
            // Mode is set before LineNumberToParseOn, so the config's line number overwrites the 1
            // that the Mode setter writes for Exact. A null config leaves every other property as
            // it was.
            if (config == null)
            {
                return;
            }
            CaseSensitive = config.CaseSensitive;
            NumberOfOccurrencesToSkip = config.NumberOfOccurrencesToSkip;
            LineNumberToParseOn = config.LineNumberToParseOn;
            Keyword = config.Keyword;
        }

        public async Task UpdateMultilineConfiguration(MultilineParsingConfig config)
        {
            if (config == null)
            {
                // A null config is swapped for a disabled one, so the properties are reset from it
                // rather than left holding earlier values.
                config = new MultilineParsingConfig(false, null, null);
            }

            // The keyword is loaded before the flag, so the flag's setter sees it and starts no
            // suggestion fetch that could overwrite it later.
            PreParsingKeyword = config.PreParsingKey;
            IsPreParsingEnabled = config.PreParsingEnabled;
            DuplicateKeyword1 = config.DuplicateKey1;
            DuplicateKeyword2 = config.DuplicateKey2;
            DuplicateKeyword3 = config.DuplicateKey3;
            DuplicateKeyword4 = config.DuplicateKey4;

            // The suggestion is awaited here, so the keyword is filled in by the time the returned
            // task completes. A failed fetch leaves it as an empty string.
            if (IsPreParsingEnabled && string.IsNullOrEmpty(PreParsingKeyword))
            {
                PreParsingKeyword = await GetPreParsingKeywordSuggestion();
            }
        }

        /// <summary>
        /// Get this screen's configuration, returns null if the configuration cannot be created.
        /// </summary>
        /// <returns>Sentry payout config.</returns>
        public SentryPayoutConfig GetConfiguration()
        {
            try
            {
                // Only Skip mode carries case sensitivity and the keyword. Counts are cast to byte
                // without a range check, so in the default unchecked context a skip count of 300
                // becomes 44. Exact sends only a line number, with case sensitivity off and no
                // keyword. Standard sends custom parsing off with both counts zero.
                if (Mode == SentryParsingMode.Skip)
                {
                    return new SentryPayoutConfig(true, _caseSensitive, (byte)_numberOfOccurrencesToSkip, 0, _keyword);
                }
                else if (Mode == SentryParsingMode.Exact)
                {
                    return new SentryPayoutConfig(true, false, 0, (byte)_lineNumberToParseOn, null);
                }
                return new SentryPayoutConfig(false, false, 0, 0, null);
            }
            catch (ArgumentException e)
            {
                Logger.Error("Exception thrown attempting to get Sentry payout config: {0}", e);
                return null;
            }
        }

        public MultilineParsingConfig GetMultilineConfiguration()
        {
            try
            {
                // Carries only the first duplicate keyword. GetDupeWordsConfig is the variant that
                // passes all four.
                return new MultilineParsingConfig(_preParsingEnabled, _preParsingKeyword, _duplicateKeyword1);
            }
            catch (ArgumentException e)
            {
                Logger.Error(e, "Exception thrown attempting to get Multiline parsing config");
                return null;
            }
        }

        /// <summary>
        /// Uses the same enabled flag, keyword and first duplicate keyword as
        /// GetMultilineConfiguration, adding the second to fourth duplicate keywords from their
        /// properties.
        /// </summary>
        public MultilineParsingConfig GetDupeWordsConfig()
        {
            try
            {
                return new MultilineParsingConfig(_preParsingEnabled, _preParsingKeyword, _duplicateKeyword1, DuplicateKeyword2,
                    DuplicateKeyword3, DuplicateKeyword4);
            }
            catch (ArgumentException e)
            {
                Logger.Error(e, "Exception thrown attempting to get Dupe words config");
                return null;
            }
        }

        /// <summary>
        /// Each call creates and disposes its own HttpClient and returns the response body as the
        /// suggestion. Any exception, including a network failure, is logged and becomes an empty
        /// string, so the returned task does not fault from the request.
        /// </summary>
        public async Task<string> GetPreParsingKeywordSuggestion()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    return await httpClient.GetStringAsync("https://www.dinopass.com/password/simple");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception thrown attempting to get pre-parsing keyword suggestion");
                return string.Empty;
            }
        }

        public SentryParsingMode Mode
        {
            get{
                return _mode;
            }
            set
            {
                // Choosing Exact resets the line number to 1 every time, before the mode itself is
                // stored and raised, so any earlier line number is lost.
                if (value == SentryParsingMode.Exact)
                {
                    LineNumberToParseOn = 1;
                }
                SetProperty(ref _mode, value);
            }
        }
        public Boolean CaseSensitive
        {
            get
            {
                return _caseSensitive;
            }
            set
            {
                SetProperty(ref _caseSensitive, value);
            }
        }
        public int NumberOfOccurrencesToSkip
        {
            get
            {
                return _numberOfOccurrencesToSkip;
            }
            set
            {
                SetProperty(ref _numberOfOccurrencesToSkip, value);
            }
        }
        public int LineNumberToParseOn
        {
            get
            {
                return _lineNumberToParseOn;
            }
            set
            {
                SetProperty(ref _lineNumberToParseOn, value);
            }
        }
        public int NumberOfSentryDigits
        {
            get
            {
                return _sentryDigits;
            }
            set
            {
                SetProperty(ref _sentryDigits, value);
            }
        }
        public String Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                SetProperty(ref _keyword, value);
            }
        }

        public bool IsSentryConfig2Supported
        {
            get => _isSentryConfig2Supported;
            set
            {
                SetProperty(ref _isSentryConfig2Supported, value);
            }
        }
        public bool IsSentryDupesConfig2Supported
        {
            get => _isSentryDupesConfig2Supported;
            set
            {
                SetProperty(ref _isSentryDupesConfig2Supported, value);
            }
        }

        // multiline parsing configurations
        public bool IsPreParsingEnabled
        {
            get => _preParsingEnabled;
            set
            {
                // The action passed to SetProperty starts a fetch that is not awaited. Its
                // continuation assigns the result to PreParsingKeyword whenever the fetch
                // finishes. Because the fetch catches its own errors, task.Result holds a string,
                // possibly empty, instead of throwing.
                SetProperty(ref _preParsingEnabled, value, "IsPreParsingEnabled", () =>
                {
                    if (value && string.IsNullOrEmpty(PreParsingKeyword))
                    {
                        GetPreParsingKeywordSuggestion().ContinueWith(task =>
                        {
                            PreParsingKeyword = task.Result;
                        });
                    }
                });
            }
        }

        public string PreParsingKeyword
        {
            get => _preParsingKeyword;
            set => SetProperty(ref _preParsingKeyword, value);
        }

        public string DuplicateKeyword1
        {
            get => _duplicateKeyword1;
            set => SetProperty(ref _duplicateKeyword1, value);
        }

        public string DuplicateKeyword2
        {
            get => _duplicateKeyword2;
            set => SetProperty(ref _duplicateKeyword2, value);
        }
        public string DuplicateKeyword3
        {
            get => _duplicateKeyword3;
            set => SetProperty(ref _duplicateKeyword3, value);
        }
        public string DuplicateKeyword4
        {
            get => _duplicateKeyword4;
            set => SetProperty(ref _duplicateKeyword4, value);
        }

        private bool _isHidePreSentryKeySupported;

        public bool IsHidePreSentryKeySupported
        {
            get => _isHidePreSentryKeySupported;
            set => SetProperty(ref _isHidePreSentryKeySupported, value);
        }

        private bool _hidePreSentryKey;

        public bool HidePreSentryKey
        {
            get => _hidePreSentryKey;
            set => SetProperty(ref _hidePreSentryKey, value);
        }
    }
}
