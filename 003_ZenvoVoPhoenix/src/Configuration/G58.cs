/*
 * Holds the printing settings for three ticket kinds, coin, note and payout: a value multiplier,
 * decimal places, a symbol and an enabled flag for each, three logo paths, and for each kind a
 * list of text lines with a parallel list of font size, font height and line type tuples. Load
 * fills the settings from a plain text file of exactly 132 lines read at fixed positions, and Save
 * writes the same layout back, one value per line. SetLineContents and SetLineContentParameters
 * replace a kind's lists wholesale, and the Get methods pick a value by ticket kind, falling back
 * to a neutral value for any other kind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Phoenix.GamingTicket;

namespace ZenvoVo.Phoenix.Configuration
{
    /// <summary>
    /// Class reads G58.phg and deserializes the data
    /// </summary>
    public class G58 : ISettingsFile
    {
        /// <summary>
        /// Set at the very start of Load, before the file is opened, so it holds the requested path
        /// even when that load throws or returns SettingsFileReadFail.
        /// </summary>
        public string LastLoadPath { get; protected set; }
        /// <summary>
        /// Load never reads this from the file and always sets it to 1, while Save still writes the
        /// current value as the first line.
        /// </summary>
        public int PrinterType { get; protected set; }
        public string Logo1Path { get; protected set; } = string.Empty;
        public string Logo2Path { get; protected set; } = string.Empty;
        public string Logo3Path { get; protected set; } = string.Empty;

        /// <summary>
        /// Data type multipliers
        /// </summary>
        public int CoinDataMultiplier { get; protected set; }
        public int NoteDataMultiplier { get; protected set; }
        public int PayoutDataMultiplier { get; protected set; }
        
        /// <summary>
        /// Number of displayed decimal places
        /// </summary>
        public int CoinDecimalPlaces { get; protected set; }
        public int NoteDecimalPlaces { get; protected set; }
        public int PayoutDecimalPlaces { get; protected set; }
        public bool IncludeSymbol { get; protected set; }

        /// <summary>
        /// Symbol to be appended to data
        /// </summary>
        public char CoinSymbol { get; protected set; }
        public char NoteSymbol { get; protected set; }
        public char PayoutSymbol { get; protected set; }

        /// <summary>
        /// Are coin, note, or payout ticket types enabled
        /// </summary>
        public bool CoinEnabled { get; protected set; }
        public bool NoteEnabled { get; protected set; }
        public bool PayoutEnabled { get; protected set; }

        /// <summary>
        /// Line contents as entered by user
        /// </summary>
        private List<string> _mCoinLines;
        private List<string> _mNoteLines;
        private List<string> _mPayoutLines;

        /// <summary>
        /// Line parameters
        /// </summary>
        private List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> _mCoinTextParams;
        private List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> _mNoteTextParams;
        private List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> _mPayoutTextParams;

        public ReadOnlyCollection<string> CoinLines
        {
            // A read-only view over the current list. SetLineContents and Load replace the list, so
            // a view taken earlier keeps showing the old contents.
            get { return _mCoinLines.AsReadOnly(); }
        }

        public ReadOnlyCollection<string> NoteLines
        {
            get { return _mNoteLines.AsReadOnly(); }
        }

        public ReadOnlyCollection<string> PayoutLines
        {
            get { return _mPayoutLines.AsReadOnly(); }
        }

        public ReadOnlyCollection<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> CoinTextParams
        {
            get { return _mCoinTextParams.AsReadOnly(); }
        }

        public ReadOnlyCollection<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> NoteTextParams
        {
            get { return _mNoteTextParams.AsReadOnly(); }
        }

        public ReadOnlyCollection<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> PayoutTextParams
        {
            get { return _mPayoutTextParams.AsReadOnly(); }
        }

        /// <summary>
        /// Main constructor, creates new instances of lists
        /// </summary>
        public G58()
        {
            _mCoinLines = new List<string>();
            _mNoteLines = new List<string>();
            _mPayoutLines = new List<string>();

            _mCoinTextParams =
                new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>();
            _mNoteTextParams =
                new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>();
            _mPayoutTextParams =
                new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>();
        }

        /// <summary>
        /// Copies data into a new list for the chosen kind, so later changes to the caller's
        /// sequence do not reach this object. A null sequence throws from the List constructor.
        /// Unlike the Get methods, a kind outside Coin, Note and Payout throws instead of falling
        /// back. Save writes whatever count is stored, but Load reads back exactly 10 lines per
        /// kind.
        /// </summary>
        public void SetLineContents(IEnumerable<string> data, GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    _mCoinLines = new List<string>(data);
                    break;
                case GamingTicketTypes.Note:
                    _mNoteLines = new List<string>(data);
                    break;
                case GamingTicketTypes.Payout:
                    _mPayoutLines = new List<string>(data);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Same replacement rule as SetLineContents, for the font and line type tuples. Save writes
        /// three lines per tuple and Load reads back exactly 30 numbers per kind, so a list of 10
        /// tuples fills that slot.
        /// </summary>
        public void SetLineContentParameters(IEnumerable<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> data,
            GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    _mCoinTextParams = new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>(data);
                    break;
                case GamingTicketTypes.Note:
                    _mNoteTextParams = new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>(data);
                    break;
                case GamingTicketTypes.Payout:
                    _mPayoutTextParams = new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>(data);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Save settings to file, in the layout Load reads
        /// </summary>
        /// <param name="path"></param>
        public virtual ReturnCode Save(string path)
        {
            // StreamWriter with a path creates the file or replaces its contents, and any I/O
            // exception propagates to the caller instead of becoming a ReturnCode.
            using (var writer = new StreamWriter(path))
            {
                //write the header portion of the file
                writer.WriteLine(PrinterType);
                writer.WriteLine(CoinDataMultiplier);
                writer.WriteLine(NoteDataMultiplier);
                writer.WriteLine(PayoutDataMultiplier);
                writer.WriteLine(CoinDecimalPlaces);
                // Flags are written as 1 or 0, and ReadBool turns any nonzero integer back into
                // true.
                writer.WriteLine(CoinEnabled ? 1 : 0);
                writer.WriteLine(NoteEnabled ? 1 : 0);
                writer.WriteLine(PayoutEnabled ? 1 : 0);
                writer.WriteLine(IncludeSymbol ? 1 : 0);
                writer.WriteLine(Logo1Path);
                writer.WriteLine(Logo2Path);
                writer.WriteLine(Logo3Path);

                //write the line contents
                foreach (var line in _mCoinLines)
                {
                    writer.WriteLine(line);
                }

                foreach (var line in _mNoteLines)
                {
                    writer.WriteLine(line);
                }

                foreach (var line in _mPayoutLines)
                {
                    writer.WriteLine(line);
                }

                // Each tuple becomes three numbers in the order size, height, line type.
                foreach (var param in _mCoinTextParams)
                {
                    writer.WriteLine((int)param.Item1);
                    writer.WriteLine((int)param.Item2);
                    writer.WriteLine((int)param.Item3);
                }

                foreach (var param in _mNoteTextParams)
                {
                    writer.WriteLine((int)param.Item1);
                    writer.WriteLine((int)param.Item2);
                    writer.WriteLine((int)param.Item3);
                }

                foreach (var param in _mPayoutTextParams)
                {
                    writer.WriteLine((int)param.Item1);
                    writer.WriteLine((int)param.Item2);
                    writer.WriteLine((int)param.Item3);
                }
            }

            // Success is the only code returned here, and failures surface as exceptions from the
            // writer.
            return ReturnCode.Success;
        }

        /// <summary>
        /// Load settings from file
        /// </summary>
        /// <param name="path"></param>
        public virtual ReturnCode Load(string path)
        {
            LastLoadPath = path;
            var lines = new List<string>();

            //collect all the lines in the file
            using (var reader = new StreamReader(path))
            {
                // ReadLine strips line endings and keeps a blank line as an empty string, so blank
                // ticket lines still count toward the total.
                while (!reader.EndOfStream)
                {
                    lines.Add(reader.ReadLine());
                }
            }

            // 132 = 12 header lines + 3 kinds × 10 text lines + 3 kinds × 30 parameter numbers.
            // Any other count returns before any property except LastLoadPath changes.
            if (lines.Count != 132)
            {
                return ReturnCode.SettingsFileReadFail;
            }

            //send data through to buffers
            PrinterType = 1;
            // The symbols and printer type are not read from the file, so every load resets them
            // to fixed values, with all three symbols set to '$'.
            CoinSymbol = '$';
            NoteSymbol = PayoutSymbol = CoinSymbol;
            // Unparsable numbers become -1 through ReadInt's default, so a damaged multiplier line
            // yields -1 instead of failing the load.
            CoinDataMultiplier = ReadInt(lines[1], -1);
            NoteDataMultiplier = ReadInt(lines[2], -1);
            PayoutDataMultiplier = ReadInt(lines[3], -1);
            CoinDecimalPlaces = ReadInt(lines[4], -1);
            // The file holds a single decimal places entry, which is shared by all three kinds.
            NoteDecimalPlaces = PayoutDecimalPlaces = CoinDecimalPlaces;
            CoinEnabled = ReadBool(lines[5]);
            NoteEnabled = ReadBool(lines[6]);
            PayoutEnabled = ReadBool(lines[7]);
            IncludeSymbol = ReadBool(lines[8]);
            // Logo paths are taken verbatim, with no trimming or existence check.
            Logo1Path = lines[9];
            Logo2Path = lines[10];
            Logo3Path = lines[11];

            _mCoinLines = lines.Skip(12).Take(10).ToList();
            _mNoteLines = lines.Skip(22).Take(10).ToList();
            _mPayoutLines = lines.Skip(32).Take(10).ToList();

            _mCoinTextParams = new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>();
            var buffer = lines.Skip(42).Take(30).ToArray().Split(3);
            foreach (var b in buffer)
            {
                // An unparsable entry gives -1, which the unchecked byte cast turns into 255
                // before it becomes the enum value. A parsed 300 likewise becomes 44.
                var f = (GamingFontSizes)(byte)ReadInt(b[0], -1);
                var h = (GamingFontHeights)(byte)ReadInt(b[1], -1);
                var t = (GamingTicketLineTypes)(byte)ReadInt(b[2], -1);
                _mCoinTextParams.Add(Tuple.Create(f, h, t));
            }

            _mNoteTextParams = new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>();
            buffer = lines.Skip(72).Take(30).ToArray().Split(3);
            foreach (var b in buffer)
            {
                var f = (GamingFontSizes)(byte)ReadInt(b[0], -1);
                var h = (GamingFontHeights)(byte)ReadInt(b[1], -1);
                var t = (GamingTicketLineTypes)(byte)ReadInt(b[2], -1);
                _mNoteTextParams.Add(Tuple.Create(f, h, t));
            }

            _mPayoutTextParams = new List<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>();
            buffer = lines.Skip(102).Take(30).ToArray().Split(3);
            foreach (var b in buffer)
            {
                var f = (GamingFontSizes)(byte)ReadInt(b[0], -1);
                var h = (GamingFontHeights)(byte)ReadInt(b[1], -1);
                var t = (GamingTicketLineTypes)(byte)ReadInt(b[2], -1);
                _mPayoutTextParams.Add(Tuple.Create(f, h, t));
            }

            // Success also covers files whose numeric lines did not parse, since those fall back
            // to defaults instead of failing.
            return ReturnCode.Success;
        }

        protected static char ReadChar(string s, char defaultChar = '$')
        {
            // Parses the text as an int and returns that code as a character. Text that does not
            // parse gives defaultChar.
            var value = ReadInt(s, defaultChar);
            // For example, the text "abc" fails to parse, so the default '$' is used as its code
            // 36 and cast back to '$', while the text "65" gives 'A'.
            return (char)value;
        }

        /// <summary>
        /// Wraps int.TryParse with the current culture's integer rules, so null, empty or
        /// out-of-range text all return defaultInt.
        /// </summary>
        protected static int ReadInt(string s, int defaultInt = -1)
        {
            if (!int.TryParse(s, out var value))
            {
                return defaultInt;
            }

            return value;
        }

        /// <summary>
        /// Zero and unparsable text give false, and any other integer, such as 1 or -5, gives true.
        /// </summary>
        protected static bool ReadBool(string s)
        {
            return ReadInt(s, 0) != 0;
        }

        /// <summary>
        /// Kinds other than Coin, Note and Payout report disabled instead of throwing.
        /// </summary>
        public bool GetIsEnabled(GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    return CoinEnabled;
                case GamingTicketTypes.Note:
                    return NoteEnabled;
                case GamingTicketTypes.Payout:
                    return PayoutEnabled;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Other kinds get 1, which leaves a value unchanged when multiplied.
        /// </summary>
        public int GetMultiplier(GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    return CoinDataMultiplier;
                case GamingTicketTypes.Note:
                    return NoteDataMultiplier;
                case GamingTicketTypes.Payout:
                    return PayoutDataMultiplier;
                default:
                    return 1;
            }
        }

        public int GetDecimalPlaces(GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    return CoinDecimalPlaces;
                case GamingTicketTypes.Note:
                    return NoteDecimalPlaces;
                case GamingTicketTypes.Payout:
                    return PayoutDecimalPlaces;
                default:
                    return 0;
            }
        }

        public char GetSymbol(GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    return CoinSymbol;
                case GamingTicketTypes.Note:
                    return NoteSymbol;
                case GamingTicketTypes.Payout:
                    return PayoutSymbol;
                default:
                    return '$';
            }
        }

        /// <summary>
        /// Counts come from the stored lists, so after Load each known kind reports 10, while
        /// SetLineContents can make it any count.
        /// </summary>
        public int GetLineCount(GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    return CoinLines.Count;
                case GamingTicketTypes.Note:
                    return NoteLines.Count;
                case GamingTicketTypes.Payout:
                    return PayoutLines.Count;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// ToList copies the current list, so the returned collection stays the same if Load or a
        /// setter later replaces the field. Other kinds get an empty collection.
        /// </summary>
        public ReadOnlyCollection<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> GetLineConfigs(
            GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    return CoinTextParams.ToList().AsReadOnly();
                case GamingTicketTypes.Note:
                    return NoteTextParams.ToList().AsReadOnly();
                case GamingTicketTypes.Payout:
                    return PayoutTextParams.ToList().AsReadOnly();
                default:
                    return Enumerable.Empty<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>>()
                        .ToList()
                        .AsReadOnly();
            }
        }

        /// <summary>
        /// Returns a copy in the same way as GetLineConfigs, or an empty collection for other
        /// kinds.
        /// </summary>
        public ReadOnlyCollection<string> GetLineData(GamingTicketTypes type)
        {
            switch (type)
            {
                case GamingTicketTypes.Coin:
                    return CoinLines.ToList().AsReadOnly();
                case GamingTicketTypes.Note:
                    return NoteLines.ToList().AsReadOnly();
                case GamingTicketTypes.Payout:
                    return PayoutLines.ToList().AsReadOnly();
                default:
                    return Enumerable.Empty<string>().ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// The index is 1-based to match Logo1Path to Logo3Path, and 0, 4 or any other value gives
        /// an empty string.
        /// </summary>
        public string GetLogoPath(int index)
        {
            switch (index)
            {
                case 1:
                    return Logo1Path;
                case 2:
                    return Logo2Path;
                case 3:
                    return Logo3Path;
                default:
                    return string.Empty;
            }
        }
    }
}
