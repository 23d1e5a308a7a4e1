/*
 * Holds a text-matching configuration: custom versus standard parsing, case sensitivity, a count
 * of occurrences to skip, a line number and a keyword. The constructor normalizes the keyword and
 * then runs Validate, which throws ArgumentException for a disallowed combination. Every instance,
 * including one built by the parser, has therefore passed those rules. Serialize and the parser
 * share a fixed 19-byte layout: flags, line number, skip count and a 16-byte keyword.
 */
using System;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Phoenix
{
    public class SentryPayoutConfig : IParseable
    {
        public SentryPayoutConfig(bool customParsingEnable, bool caseSensitive = false,
            byte numberOfOccurrencesToSkip = 0, byte lineNumberToParseOn = 0, string keyword = null)
        {
            CustomParsingEnable = customParsingEnable;
            CaseSensitive = caseSensitive;
            NumberOfOccurrencesToSkip = numberOfOccurrencesToSkip;
            LineNumberToParseOn = lineNumberToParseOn;
            // Case-insensitive keywords are stored in upper case, so "pay" becomes "PAY". A null
            // keyword stays null and replaces the "" initializer.
            Keyword = caseSensitive ? keyword : keyword?.ToUpperInvariant();

            Validate();
        }

        private static readonly ILog Log = LogProvider.For<SentryPayoutConfig>();

        public bool CustomParsingEnable { get; }

        public bool CaseSensitive { get; }

        public byte NumberOfOccurrencesToSkip { get; }

        public byte LineNumberToParseOn { get; }

        public string Keyword { get; } = "";

        private void Validate()
        {
            if (CustomParsingEnable)
            {
                if (LineNumberToParseOn > 0)
                {
                    if (!CaseSensitive && NumberOfOccurrencesToSkip == 0 && string.IsNullOrEmpty(Keyword))
                    {
                        return;
                    }

                    Log.Error("Case sensitivity, number of occurrences to skip and keyword must all be disable if using exact parsing.");
                    throw new ArgumentException("Case sensitivity, number of occurrences to " +
                        "skip and keyword must all be disable if using exact parsing.");
                }

                // Keyword mode needs 1 to 16 characters, all below 128, so Serialize can store
                // each one as a single byte in the 16-byte field.
                if (!string.IsNullOrEmpty(Keyword) && Keyword.Length <= 16 &&
                    Keyword.All(c => c < 128))
                {
                    return;
                }

                Log.Error("Keyword must be non-null, ASCII characters only, and have length between 1 and 16 inclusive.");
                throw new ArgumentException("Keyword must be non-null, ASCII characters only, " +
                    "and have length between 1 and 16 inclusive.");
            }

            // standard parsing
            bool allDisabled = LineNumberToParseOn == 0 && !CaseSensitive && NumberOfOccurrencesToSkip == 0 &&
                string.IsNullOrEmpty(Keyword);
            // With custom parsing off, every other option must be at its default value.
            if (allDisabled)
            {
                return;
            }

            Log.Error("All options must be disabled if Custom Parsing is disabled.");
            throw new ArgumentException("All options must be disabled if Custom Parsing is disabled.");
        }

        public override string ToString() =>
            $"CustomParsingEnable={CustomParsingEnable}, CaseSensitive={CaseSensitive}, " +
            $"NumberOfOccurrencesToSkip={NumberOfOccurrencesToSkip}, LineNumberToParseOn={LineNumberToParseOn}, " +
            $"Keyword={Keyword ?? "null"}";

        public byte[] Serialize()
        {
            int deserializeEnables = 0;
            if (CustomParsingEnable)
            {
                // Bit 0 marks custom parsing and bit 1 marks case sensitivity, so a custom,
                // case-sensitive config writes 0x03.
                deserializeEnables |= 0b00000001;
            }

            if (CaseSensitive)
            {
                deserializeEnables |= 0b00000010;
            }

            byte lineToParse = LineNumberToParseOn;
            byte occurrencesToSkip = NumberOfOccurrencesToSkip;
            // The keyword is zero-padded to 16 bytes, making 3 + 16 = 19 bytes in all.
            byte[] keywordBytes = new byte[16];
            if (Keyword != null)
            {
                for (int i = 0; i < Keyword.Length; i++)
                {
                    keywordBytes[i] = (byte)Keyword[i];
                }
            }

            return new byte[] { (byte)deserializeEnables, lineToParse, occurrencesToSkip }.Concat(keywordBytes);
        }
    }

    internal class SentryPayoutConfigParser : BaseModelParser<SentryPayoutConfig>
    {
        public override SentryPayoutConfig Parse(byte[] data)
        {
            if (data == null || data.Length != 19)
            {
                return null; // invalid length
            }

            byte deserializeEnable = data.Slice(0, 1).First();
            byte lineAndOccurrence = data.Slice(1, 1).First();
            byte occurrencesToSkip = data.Slice(2, 1).First();
            byte[] keywordBytes = data.Slice(3, 0);

            // Flag bits other than the lowest two are ignored.
            bool customParsing = (deserializeEnable & 0b00000001) == 0b00000001; // else standard parsing
            bool caseSensitive = (deserializeEnable & 0b00000010) == 0b00000010; // else case insensitive

            // lineAndOccurrence is a "pseudo" enum, but a regular byte works just fine
            string keyword = keywordBytes.ByteArrayToASCIIString(string.Empty).Trim((char)0);

            // The zero padding is trimmed from the keyword above. The constructor re-runs
            // Validate, so a 19-byte block holding a disallowed combination throws
            // ArgumentException instead of returning null.
            return new SentryPayoutConfig(customParsing, caseSensitive, occurrencesToSkip, lineAndOccurrence,
                keyword);
        }
    }
}
