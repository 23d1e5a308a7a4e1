namespace ZenvoVo.Phoenix.GamingTicket
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using ZenvoVo.Core;
    using ZenvoVo.Core.Logging;
    using ZenvoVo.Phoenix.Internal;

    /// <summary>
    /// This represents a command to print a gaming report for a given range of dates.
    /// </summary>
    public class GamingReport : IParseable
    {
        /// <summary>
        /// Gets or sets the day of the month of the first date in the range of the report.
        /// </summary>
        /// <value>The start day.</value>
        public char StartDay { get; set; }

        /// <summary>
        /// Gets or sets the month of the first date in the range of the report.
        /// </summary>
        /// <value>The start month.</value>
        public char StartMonth { get; set; }

        /// <summary>
        /// Gets or sets the start year.
        /// </summary>
        /// <value>The start year.</value>
        public char StartYear { get; set; }

        /// <summary>
        /// Gets or sets the day of the month of the last date in the range of the report.
        /// </summary>
        /// <value>The end day.</value>
        public char EndDay { get; set; }

        /// <summary>
        /// Gets or sets the month of the last date in the range of the report.
        /// </summary>
        /// <value>The month.</value>
        public char EndMonth { get; set; }

        /// <summary>
        /// Gets or sets the end year.
        /// </summary>
        /// <value>The end year.</value>
        public char EndYear { get; set; }

        /// <summary>
        /// Serializes this <see cref="GamingReport"/> instance.
        /// </summary>
        /// <returns>The serialized representation of this <see cref="GamingReport"/> instance.</returns>
        public byte[] Serialize()
        {
            // Six bytes: start day, month and year, then end day, month and year, each taken from
            // the low byte of its char.
            return new[]
            {
                (byte)this.StartDay, (byte)this.StartMonth, (byte)this.StartYear,
                (byte)this.EndDay, (byte)this.EndMonth, (byte)this.EndYear,
            };
        }

        /// <summary>
        /// Creates an instance of the <see cref="GamingReport"/> class for the given range of dates
        /// </summary>
        /// <param name="from">First date to include in the report</param>
        /// <param name="to">Last date to include in the report.</param>
        /// <returns>A new instance of the <see cref="GamingReport"/> class.</returns>
        public static GamingReport Range(DateTime from, DateTime to)
        {
            var result = new GamingReport()
            {
                StartDay = from.Day.ToLsbBCD(),
                StartMonth = from.Month.ToLsbBCD(),
                StartYear = PhoenixRTC.YearToPhoenixReport(from),
                EndDay = to.Day.ToLsbBCD(),
                EndMonth = to.Month.ToLsbBCD(),
                EndYear = PhoenixRTC.YearToPhoenixReport(to),
            };

            return result;
        }
    }

    /// <summary>
    /// TicketBuilder
    /// </summary>
    public sealed class GamingTicketBuilder
    {
        #region Defaults

        /// <summary>
        /// The default currency symbol
        /// </summary>
        private const char DefaultCurrencySymbol = '$';

        /// <summary>
        /// The default currency multiplier
        /// </summary>
        private const ushort DefaultCurrencyMultiplier = 1;

        /// <summary>
        /// The default decimal place
        /// </summary>
        private const byte DefaultDecimalPlace = 2;

        /// <summary>
        /// The default line count
        /// </summary>
        private const int DefaultLineCount = 10;
        #endregion

        /// <summary>
        /// The model
        /// </summary>
        private readonly GamingTicketModel _mModel;

        /// <summary>
        /// The type
        /// </summary>
        private readonly GamingTicketTypes _mType;

        /// <summary>
        /// Initializes a new instance of the <see cref="GamingTicketBuilder"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public GamingTicketBuilder(GamingTicketTypes type)
        {
            this._mType = type;
            // New models start enabled with '$', multiplier 1 and two decimals until the setters
            // change them.
            this._mModel = new GamingTicketModel()
            {
                CurrencySymbol = DefaultCurrencySymbol,
                CurrencyMultiplier = DefaultCurrencyMultiplier,
                DecimalPlace = DefaultDecimalPlace,
                Enabled = true,
            };
        }

        /// <summary>
        /// Sets the enabled.
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <returns>GamingTicketBuilder.</returns>
        public GamingTicketBuilder SetEnabled(bool enabled)
        {
            this._mModel.Enabled = enabled;
            return this;
        }

        /// <summary>
        /// Sets the line count.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <returns>GamingTicketBuilder.</returns>
        public GamingTicketBuilder SetLineCount(int count)
        {
            this._mModel.LineCount = count;
            return this;
        }

        /// <summary>
        /// Sets the line info.
        /// </summary>
        /// <param name="lineConfigs">The line configs.</param>
        /// <returns>GamingTicketBuilder.</returns>
        public GamingTicketBuilder SetLineInfo(IEnumerable<GamingTicketLine> lineConfigs)
        {
            foreach (var l in lineConfigs)
            {
                // Incoming lines are given this builder's ticket type, overriding whatever they
                // held.
                l.TicketType = this._mType;
                this._mModel.SetLineInfo(l);
            }

            return this;
        }

        /// <summary>
        /// Sets the currency symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>GamingTicketBuilder.</returns>
        public GamingTicketBuilder SetCurrencySymbol(char symbol)
        {
            this._mModel.CurrencySymbol = symbol;
            return this;
        }

        /// <summary>
        /// Sets the currency multiplier.
        /// </summary>
        /// <param name="mul">The mul.</param>
        /// <returns>GamingTicketBuilder.</returns>
        public GamingTicketBuilder SetCurrencyMultiplier(ushort mul)
        {
            this._mModel.CurrencyMultiplier = mul;
            return this;
        }

        /// <summary>
        /// Sets the decimal place.
        /// </summary>
        /// <param name="dec">The dec.</param>
        /// <returns>GamingTicketBuilder.</returns>
        public GamingTicketBuilder SetDecimalPlace(byte dec)
        {
            this._mModel.DecimalPlace = dec;
            return this;
        }

        /// <summary>
        /// Builds model.
        /// </summary>
        /// <returns>GamingTicketModel.</returns>
        public GamingTicketModel Build()
        {
            // Build hands out the builder's own model, so later setter calls on the builder also
            // change the returned model.
            this._mModel.SetTicketType(this._mType);
            return this._mModel;
        }

        /// <summary>Creates a <see cref="IList{ITicketModel}"/> by reading information from a settings file. </summary>
        /// <param name="file">The file.</param>
        /// <returns>IList&lt;ITicketModel&gt;.</returns>
        public static IList<GamingTicketModel> FromSettingsFile(ISettingsFile file)
        {
            var items = new[]
                    {
                        GamingTicketTypes.Coin,
                        GamingTicketTypes.Note,
                        GamingTicketTypes.Payout,
                    };
            var list = new List<GamingTicketModel>();
            foreach (var ticketType in items)
            {
                var builder = new GamingTicketBuilder(ticketType);

                // The model holds the multiplier as a ushort, two bytes on the wire.
                builder.SetCurrencyMultiplier((ushort)file.GetMultiplier(ticketType));
                builder.SetCurrencySymbol(file.GetSymbol(ticketType));
                builder.SetDecimalPlace((byte)file.GetDecimalPlaces(ticketType));
                builder.SetLineCount(file.GetLineCount(ticketType));
                builder.SetEnabled(file.GetIsEnabled(ticketType));
                var configs = file.GetLineConfigs(ticketType);
                var data = file.GetLineData(ticketType);
                var lines = new List<GamingTicketLine>();
                // Each ticket type takes its own line count, and configs must have at least that
                // many entries.
                for (var n = 0; n < file.GetLineCount(ticketType); n++)
                {
                    var line = new GamingTicketLine()
                    {
                        LineNumber = n + 1,
                        Content = data[n],
                        FontSize = configs[n].Item1,
                        FontHeight = configs[n].Item2,
                        LineType = configs[n].Item3,
                        TicketType = ticketType,
                    };

                    lines.Add(line);
                }

                builder.SetLineInfo(lines);
                list.Add(builder.Build());
            }

            return list;
        }
    }

    /// <summary>
    /// TicketModel
    /// </summary>
    public sealed class GamingTicketModel : IParseable
    {
        #region Fields

        /// <summary>
        /// The line data
        /// </summary>
        private readonly Dictionary<int, GamingTicketLine> _mLineData;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GamingTicketModel"/> class.
        /// </summary>
        public GamingTicketModel()
        {
            this._mLineData = new Dictionary<int, GamingTicketLine>();
            this.CurrencySymbol = '$';
        }
        #endregion

        /// <summary>
        /// Gets or sets the lines.
        /// </summary>
        /// <value>The lines.</value>
        public IList<GamingTicketLine> Lines
        {
            get
            {
                // Returns a read-only snapshot; changes to the dictionary afterwards do not show
                // up in it.
                return this._mLineData.Values.ToList().AsReadOnly();
            }

            set
            {
                // The setter keys lines by list position starting at 0, while SetLineInfo keys by
                // LineNumber. Mixing both can leave the same line under two keys.
                for (var l = 0; l < value.Count; l++)
                {
                    this._mLineData[l] = value[l];
                }
            }
        }

        /// <summary>
        /// Gets or sets the type
        /// </summary>
        /// <value>The type.</value>
        public GamingTicketTypes TicketType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GamingTicketModel"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the line-count
        /// </summary>
        /// <value>The line count.</value>
        public int LineCount { get; internal set; }

        /// <summary>
        /// Gets or sets the currency multiplier.
        /// </summary>
        /// <value>The currency multiplier.</value>
        public ushort CurrencyMultiplier { get; set; }

        /// <summary>
        /// Gets or sets the decimal place.
        /// </summary>
        /// <value>The decimal place.</value>
        public byte DecimalPlace { get; set; }

        /// <summary>
        /// Gets or sets the currency symbol.
        /// </summary>
        /// <value>The symbol.</value>
        public char CurrencySymbol { get; set; }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <returns>System.Byte[][].</returns>
        public byte[] Serialize()
        {
            // An order for the data of a Model-Object
            // - isEnabled
            // - currencyMultiplier
            // - decimalPlace
            // - currensySymbol
            // - lineObject-count
            // -- for every line object:
            // --- fontSize
            // --- fontHeigh
            // --- lineType

            var data = new List<byte>()
                           {
                               (byte)((byte)this.TicketType | (this.Enabled ? 0x10 : 0x00)),
                               (byte)((this.CurrencyMultiplier >> 8) & 0xFF),
                               (byte)(this.CurrencyMultiplier & 0xFF),
                               this.DecimalPlace,
                               (byte)this.CurrencySymbol
                           };
            // Per-line formatting is written in dictionary enumeration order, not sorted by line
            // number.
            foreach (var line in this.Lines)
            {
                data.Add((byte)line.FontSize);
                data.Add((byte)line.FontHeight);
                data.Add((byte)line.LineType);
            }

            return data.ToArray();
        }

        /// <summary>
        /// Sets the type of the ticket.
        /// </summary>
        /// <param name="type">The type.</param>
        public void SetTicketType(GamingTicketTypes type)
        {
            this.TicketType = type;
            // Keeps every stored line's ticket type in step with the model.
            foreach (var key in this._mLineData.Keys)
            {
                this._mLineData[key].TicketType = type;
            }
        }

        /// <summary>
        /// Sets the line info.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <exception cref="ArgumentNullException">line</exception>
        public void SetLineInfo(GamingTicketLine line)
        {
            if (line == null)
            {
                throw new ArgumentNullException("line");
            }

            // A line with an existing LineNumber replaces the earlier one, so duplicates keep the
            // last.
            this._mLineData[line.LineNumber] = line;
        }
    }

    /// <summary>
    /// TicketLine
    /// </summary>
    [DebuggerDisplay("Content = {Content}")]
    public sealed class GamingTicketLine : IParseable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GamingTicketLine"/> class.
        /// </summary>
        public GamingTicketLine()
            : this(0, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GamingTicketLine"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="content">The content.</param>
        public GamingTicketLine(int index, string content)
        {
            this.LineNumber = index;
            this.Content = content;
            this.LineType = GamingTicketLineTypes.Text;
        }
 
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public GamingTicketTypes TicketType { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        public int LineNumber { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public GamingFontSizes FontSize { get; set; }

        /// <summary>
        /// Gets or sets the height of the font.
        /// </summary>
        /// <value>The height of the font.</value>
        public GamingFontHeights FontHeight { get; set; }

        /// <summary>
        /// Gets or sets the type of the line.
        /// </summary>
        /// <value>The type of the line.</value>
        public GamingTicketLineTypes LineType { get; set; }

        /// <summary>
        /// A line-data command is as follows:
        /// Bytes:
        /// 1:  TicketType - 1
        /// 2:  LineIndex - 1
        /// 3:  Max Content-length
        /// 4+: Content (Left-right aligned inside the Max Content-length above)
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] Serialize()
        {
            // Ticket type and line number go on the wire one lower, so line 1 is sent as 0.
            var data = new List<byte>() { (byte)((byte)this.TicketType - 1), (byte)(this.LineNumber - 1) };
            int length;
            // The maximum characters per line depends on font size: Small 42, Medium 24, Large 16.
            // Unknown sizes get the Small width.
            switch (this.FontSize)
            {
                case GamingFontSizes.Small:
                    length = 42;
                    break;
                case GamingFontSizes.Medium:
                    length = 24;
                    break;
                case GamingFontSizes.Large:
                    length = 16;
                    break;
                default:
                    length = 42;
                    break;
            }

            data.Add((byte)length);
            // Content is centred in the fixed width, so the packet's content part has a constant
            // size per font.
            var content = this.Content.Center(length).ToByteArray();
            data.AddRange(content);
            return data.ToArray();
        }
    }

    internal class GamingTicketModelParser : BaseModelParser<GamingTicketModel>
    {
        public override GamingTicketModel Parse(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                // Byte 0 holds the ticket type with the 0x10 enabled bit, as Serialize writes it.
                var ticketType = (GamingTicketTypes)(data[0] & ~0x10);
                var builder = new GamingTicketBuilder(ticketType);
                builder.SetEnabled((data[0] & 0x10) != 0);
                // Bytes 1 and 2 hold the multiplier, high byte first, the same order Serialize
                // writes.
                builder.SetCurrencyMultiplier(data.Slice(1, 2).BigEndianToUshort());
                builder.SetDecimalPlace(data[3]);
                builder.SetCurrencySymbol((char)data[4]);
                builder.SetLineCount(data[5]);
                return builder.Build();
            }
            catch (Exception ex)
            {
                LogProvider.GetCurrentClassLogger().ErrorException("Error parsing GamingTicket", ex);
                return null;
            }
        }
    }

    internal class GamingTicketLineParser : BaseModelParser<GamingTicketLine>
    {
        private readonly int _mIndex;

        private readonly GamingTicketModel _mModel;

        public GamingTicketLineParser(GamingTicketModel model, int index)
        {
            this._mModel = model;
            this._mIndex = index;
        }

        public override GamingTicketLine Parse(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                var line = new GamingTicketLine()
                                {
                                    LineNumber = this._mIndex,
                                    TicketType = this._mModel.TicketType,
                                    FontSize = (GamingFontSizes)data[0],
                                    FontHeight = (GamingFontHeights)data[1],
                                    LineType = (GamingTicketLineTypes)data[2],
                                    Content = data.Slice(4, data[3]).GetString()
                                };
                return line;
            }
            catch
            {
                return null;
            }
        }
    }
}

namespace ZenvoVo.Phoenix.Internal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    using ZenvoVo.Core;

    /// <summary>
    /// PhoenixRTC
    /// </summary>
    internal class PhoenixRTC : IParseable
    {
        /// <summary>
        /// The epoch year
        /// </summary>
        private static readonly DateTime EpochYear = new System.DateTime(2000, 1, 1);

        /// <summary>Gets the base year.</summary>
        /// <value>The base year.</value>
        public static int BaseYear
        {
            get
            {
                var year = EpochYear;
                // Rebuilding from the ticks yields the same date, so this always returns the year
                // of EpochYear.
                year = new System.DateTime(year.Ticks);
                return year.Year;
            }
        }

        #region RTC Members

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public RTCFormat Format { get; set; }

        /// <summary>
        /// Gets or sets the seconds.
        /// </summary>
        /// <value>The seconds.</value>
        public char Seconds { get; set; }

        /// <summary>
        /// Gets or sets the minutes.
        /// </summary>
        /// <value>The minutes.</value>
        public char Minutes { get; set; }

        /// <summary>
        /// Gets or sets the hours.
        /// </summary>
        /// <value>The hours.</value>
        public char Hours { get; set; }

        /// <summary>
        /// Gets or sets the days.
        /// </summary>
        /// <value>The days.</value>
        public char Days { get; set; }

        /// <summary>
        /// Gets or sets the day of week index.
        /// </summary>
        /// <value>The day of week index.</value>
        public char DayOfWeekIndex { get; set; }

        /// <summary>
        /// Gets or sets the months.
        /// </summary>
        /// <value>The months.</value>
        public char Months { get; set; }

        /// <summary>
        /// Gets or sets the years.
        /// </summary>
        /// <value>The years.</value>
        public char Years { get; set; }

        /// <summary>The serialize.</summary>
        /// <returns>The serialized data of the object within a byte array.</returns>
        public byte[] Serialize()
        {
            return new[]
                        {
                            (byte)this.Format,
                            (byte)this.Seconds,
                            (byte)this.Minutes,
                            (byte)this.Hours,
                            (byte)this.Days,
                            (byte)this.DayOfWeekIndex,
                            (byte)this.Months,
                            (byte)this.Years,
                        };
        }

        /// <summary>Converts a DateTime to a Phoenix YY Formatted Year.</summary>
        /// <param name="proper">The proper.</param>
        /// <returns>System.Char.</returns>
        public static char YearToPhoenix(DateTime proper)
        {
            // The base year is 2000 - if the given year is 
            // not above the base year we set the year to zero
            if (proper.Year <= 2000)
            {
                // Years up to and including 2000 all become zero, so 2000 and earlier cannot be
                // told apart on the device.
                return (char)0;
            }

            // Subtract the base year from the given year
            // and BCD the remainder.
            return proper.AddYears(-1 * BaseYear).Year.ToLsbBCD();
        }

        /// <summary>Converts a DateTime to a Phoenix YY Formatted Year that's used when printing a report.</summary>
        /// <param name="proper">The proper.</param>
        /// <returns>System.Char.</returns>
        public static char YearToPhoenixReport(DateTime proper)
        {
            // The base year is 2000 - if the given year is 
            // not above the base year we set the year to zero
            if (proper.Year > 2000)
            {
                // Report years are offset by 10 above the clock format. For 2024 the year part is
                // 24, plus 10 gives 34, which is BCD-encoded.
                return (proper.AddYears(-1 * BaseYear).Year + 10).ToLsbBCD();
            }

            return (char)0;
        }

        /// <summary>Converts this instance data into a System.DateTime value.</summary>
        /// <returns>A DateTime instance from the data of this PhoenixRTC.</returns>
        public DateTime ToDateTime()
        {
            // Years are stored relative to BaseYear, so a BCD value of 24 reads back as 2024.
            var year = BaseYear + this.Years.FromLsbBCD();
            if (year < 0 || year > 9999)
            {
                // Any field out of range yields default(DateTime) instead of throwing, so callers
                // must treat DateTime.MinValue as "invalid clock".
                return new DateTime();
            }

            var months = this.Months.FromLsbBCD();
            if (months < 1 || months > 12)
            {
                return new DateTime();
            }

            var days = this.Days.FromLsbBCD();
            // Days are checked against the real month length, so 30 February is rejected even
            // though each BCD digit is valid.
            if (days < 1 || days > DateTime.DaysInMonth(year, months))
            {
                return new DateTime();
            }

            var hours = this.Hours.FromLsbBCD();
            // In AM format, hours 13 to 23 are folded down by 12. In PM format, hours below 12 are
            // moved up by 12, so a PM 03 reads back as 15 and a PM 12 (noon) stays 12.
            if (this.Format == RTCFormat.AM && hours > 12 && hours < 24)
            {
                hours -= 12;
            }
            else if (this.Format == RTCFormat.PM && hours < 12)
            {
                hours += 12;
            }

            if (hours < 0 || hours > 23)
            {
                return new DateTime();
            }

            var minutes = this.Minutes.FromLsbBCD();
            if (minutes < 0 || minutes > 59)
            {
                return new DateTime();
            }

            var seconds = this.Seconds.FromLsbBCD();
            if (seconds < 0 || seconds > 59)
            {
                return new DateTime();
            }

            // Every part was range-checked above, so this constructor does not throw.
            return new DateTime(year, months, days, hours, minutes, seconds);
        }

        /// <summary>Converts this instance data into a human readable string.</summary>
        /// <returns>The string representation of this instance</returns>
        public override string ToString()
        {
            return this.ToDateTime().ToString("R");
        }

        /// <summary>Creates a PhoenixRTC instance carrying the value of the current <b>Computer-Time</b>.</summary>
        /// <returns><see cref="PhoenixRTC"/></returns>
        public static PhoenixRTC Now()
        {
            return From(DateTime.Now);
        }

        /// <summary>Creates a PhoenixRTC instance carrying the value of the given <see cref="DateTime"/></summary>
        /// <param name="timestamp">The <see cref="DateTime"/> value.</param>
        /// <returns><see cref="PhoenixRTC"/></returns>
        public static PhoenixRTC From(DateTime timestamp)
        {
            var rtc = new PhoenixRTC
            {
                Format = timestamp.Hour < 12
                    ? RTCFormat.AM
                    : RTCFormat.PM,
                Seconds = timestamp.Second.ToLsbBCD(),
                Minutes = timestamp.Minute.ToLsbBCD(),
                Hours = timestamp.Hour > 12
                    ? timestamp.AddHours(-12).Hour.ToLsbBCD()
                    : timestamp.Hour.ToLsbBCD(),
                Days = timestamp.Day.ToLsbBCD(),
                DayOfWeekIndex = ((int)timestamp.DayOfWeek).ToLsbBCD(),
                Months = timestamp.Month.ToLsbBCD(),
                Years = YearToPhoenix(timestamp)
            };
            return rtc;
        }
        #endregion
    }

    internal class PhoenixRTCParser : BaseModelParser<PhoenixRTC>
    {
        public override PhoenixRTC Parse(byte[] data)
        {
            // The clock register is exactly 8 bytes, in the same order Serialize writes them; any
            // other length gives null.
            if (data == null || data.Length != 8)
            {
                return null;
            }

            var model = new PhoenixRTC()
                            {
                                Format = (RTCFormat)data[0],
                                Seconds = (char)data[1],
                                Minutes = (char)data[2],
                                Hours = (char)data[3],
                                Days = (char)data[4],
                                DayOfWeekIndex = (char)data[5],
                                Months = (char)data[6],
                                Years = (char)data[7],
                            };
            return model;
        }
    }
}

namespace ZenvoVo.Phoenix.Internal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    using ZenvoVo.Core;

    /// <summary>
    /// ResourceLoader - Used to load resources embedded in this DLL.
    /// </summary>
    internal static class ResourceLoader
    {
        /// <summary>
        /// The phoenix bootloader loader
        /// </summary>
        public const string PhoenixBootloaderLoader = "ZenvoVo.Phoenix.Resources.PHX_Bootloader_Loader_105.firmware";

        /// <summary>
        /// The phoenix bootloader
        /// </summary>
        public const string PhoenixBootloader = "ZenvoVo.Phoenix.Resources.PHX_Bootloader_105.firmware";

        /// <summary>Gets the resource.</summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>The raw bytes of the resource file.</returns>
        public static byte[] GetResource(string resourceName)
        {
            var assembly = typeof(ResourceLoader).Assembly;
            using (var input = assembly.GetManifestResourceStream(resourceName))
            {
                if (input == null)
                {
                    // A missing resource gives an empty array instead of null or an exception.
                    return new byte[0];
                }

                var buffer = new byte[input.Length];
                // Assumes a single Read fills the whole buffer; the return value is not checked.
                input.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>Lists all embedded resources.</summary>
        /// <returns>The names of all resources embedded in this assembly.</returns>
        public static IEnumerable<string> ListAllEmbeddedResources()
        {
            return typeof(ResourceLoader).Assembly.GetManifestResourceNames();
        }
    }

    /// <summary>
    /// Class StatusRegister.
    /// </summary>
    internal class StatusRegister : IParseable
    {
        /// <summary>
        /// Gets or sets the state of the dip switch.
        /// </summary>
        /// <value>The state of the dip switch.</value>
        public DipSwitches DipSwitchState { get; set; }

        /// <summary>
        /// Gets or sets the non fatal error.
        /// </summary>
        /// <value>The non fatal error.</value>
        public NonFatalErrors NonFatalError { get; set; }

        /// <summary>
        /// Gets or sets the fatal error.
        /// </summary>
        /// <value>The fatal error.</value>
        public FatalErrors FatalError { get; set; }

        /// <summary>
        /// Gets or sets the ESC/POS control register.
        /// </summary>
        /// <value>The ESC/POS control register.</value>
        public ControlReg EscPosReg { get; set; }

        /// <summary>
        /// Serializes this <see cref="StatusRegister"/> instance.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] Serialize()
        {
            return new[]
                       {
                           (byte)~DipSwitchState,
                           (byte)NonFatalError,
                           (byte)FatalError,
                           (byte)EscPosReg
                       };
        }

    }

    internal class StatusRegisterParser : BaseModelParser<StatusRegister>
    {
        public override StatusRegister Parse(byte[] data)
        {
            // The status block is exactly four bytes; any other length gives null.
            if (data == null || data.Length != 4)
            {
                return null;
            }

            var reg = new StatusRegister()
                        {
                            DipSwitchState = (DipSwitches)(~data[0] & 0xF),
                            NonFatalError = (NonFatalErrors)data[1],
                            FatalError = (FatalErrors)data[2],
                            EscPosReg = (ControlReg)data[3]
                        };

            return reg;
        }
    }
}

namespace ZenvoVo.Phoenix.Flashing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;

    using ZenvoVo.Core;
    using ZenvoVo.Core.Flashing;
    using ZenvoVo.Core.Logging;
    using ZenvoVo.Core.Transport;
    using ZenvoVo.Core.Utilities;
    using ZenvoVo.Phoenix.Internal;
    using ZenvoVo.IO;
    using ZenvoVo.IO.SerialDevice;

    /// <summary>BasePhoenixFlasher</summary>
    internal abstract class BasePhoenixFlasher : IFlashUpdater
    {
        /// <summary>
        /// Gets or sets the hardware model.
        /// </summary>
        /// <value>The hardware model.</value>
        public PhoenixModels HardwareModel { get; set; }

        /// <summary>
        /// Gets or sets the firmware model.
        /// </summary>
        /// <value>The firmware model.</value>
        protected PhoenixModels FirmwareModel { get; set; }

        /// <summary>Gets or sets the monitor.</summary>
        public IProgressMonitor Monitor { get; set; }

        /// <summary>Gets or sets the serial device.</summary>
        /// <value>The serial device.</value>
        /// <returns>The serial device.</returns>
        public ISerialDevice<IPacket> SerialDevice { get; set; }

        /// <summary>
        /// Gets or sets the file to flash.
        /// </summary>
        /// <value>The file to flash.</value>
        public BinaryFile FileToFlash { get; set; }

        /// <summary>
        /// Gets or sets the eeprom values.
        /// </summary>
        /// <value>The eeprom values.</value>
        public StaticEepromValues EepromValues { get; set; }

        /// <summary>Asynchronously updates firmware.</summary>
        /// <returns>A Task object containing the flash result.</returns>
        public virtual System.Threading.Tasks.Task<ReturnCode> UpdateAsync()
        {
            return System.Threading.Tasks.Task.Factory.StartNew(this.Update);
        }

        /// <summary>Updates this instance.</summary>
        /// <returns>The result of the flash operation.</returns>
        public abstract ReturnCode Update();
    }

    /// <summary>
    /// Class DefaultBootloaderProvider.
    /// </summary>
    public class DefaultBootloaderProvider : IBootloaderProvider
    {
        /// <summary>Gets the bootloader.</summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns>PhoenixBootloader.</returns>
        public PhoenixBootloader GetBootloader(string portName)
        {
            var startTime = DateTime.Now;
            var boot = new PhoenixBootloader(portName);
            // Creates a new bootloader connection every 300 ms until one reports ready or about 10
            // seconds have passed.
            do
            {
                if (boot.IsReady)
                {
                    break;
                }

                System.Threading.Tasks.Task.Delay(300).Wait();
                boot = new PhoenixBootloader(portName);
            }
            while ((DateTime.Now - startTime).TotalSeconds < 10);

            // After the timeout the last instance is returned even if it is not ready; callers
            // must check IsReady.
            return boot;
        }
    }

    /// <summary>
    /// Class FlashBlocker.
    /// </summary>
    public static class FlashBlocker
    {

        #region Constants and Fields
        /// <summary>
        /// The unv108
        /// </summary>
        private static string _unv108 = "phoenix_unv_108.ptix";

        /// <summary>
        /// The _logger
        /// </summary>
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        #endregion
        #region Properties

        /// <summary>Gets the block list.</summary>
        /// <value>The block list.</value>
        private static Dictionary<Specials, string> BlockList { get; set; } = new Dictionary<Specials, string>
            {
                { Specials.U23, _unv108 },
                { Specials.SEN2, _unv108 }
            };

        /// <summary>Gets the hashes.</summary>
        /// <value>The hashes.</value>
        private static Dictionary<string, string> Hashes { get; set; } = new Dictionary<string, string>
            {
                { _unv108, "75292ACA719C5DD06962075E3BB3A1720699294E9A853A9E9C3BDE3D2E35A8F1" }
            };
        #endregion

        #region API

        /// <summary>Tests whether the selected revision can be flashed with the reported bug</summary>
        /// <param name="revlev">The revlev.</param>
        /// <param name="filepath">The filepath.</param>
        /// <returns><c>true</c> if this instance can flash the specified revlev; otherwise, <c>false</c>.</returns>
        public static bool CanFlash(Revlev revlev, string filepath)
        {
            var special = PhoenixBugMap.GetSpecial(revlev);
            // Revisions whose special is not in the block list may be flashed with any file; no
            // file is opened for them.
            if (!BlockList.ContainsKey(special))
            {
                return true;
            }

            var filename = BlockList[special];
            // Every file named in BlockList must also have an entry in Hashes; a missing one
            // throws KeyNotFoundException here, outside the try block.
            var validHash = Hashes[filename];
            try
            {
                // Reads the whole file from its start, so the hash covers every byte on disk and
                // not only the payload that would be sent.
                using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    stream.Position = 0;
                    using (var sha = SHA256.Create())
                    {
                        var hash = sha.ComputeHash(stream);
                        var sb = hash;
                        var results = from c in sb select string.Format("{0:X2}", (int)c);
                        var actual = string.Join(string.Empty, results);
                        // Returns true when the file's hash differs from the stored one, so only
                        // the exact listed file is refused for this revision. The comparison is
                        // case-sensitive against an uppercase hex string, which is why the digest
                        // is formatted with "X2".
                        return actual != validHash;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "Failed to test flash compatibility, the following exception was thrown : {0}",
                    ex);
                // Any failure to read or hash the file (missing path, access denied) counts as
                // "cannot flash", so an unreadable file is never treated as allowed.
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Phoenix BaseStreamer
    /// </summary>
    /// <seealso cref="ZenvoVo.IO.IStreamer" />
    internal abstract class PhoenixBaseStreamer : IStreamer
    {
        #region Constants and Fields

        /// <summary>
        /// The flash delay
        /// </summary>
        protected const int FlashDelay = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoenixBaseStreamer"/> class.
        /// </summary>
        internal PhoenixBaseStreamer()
        {
            this.Monitor = new ProgressMonitor();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the firmware model.
        /// </summary>
        /// <value>The firmware model.</value>
        public PhoenixModels FirmwareModel { get; set; }

        /// <summary>Gets or sets the <see cref="IProgressMonitor"/>.</summary>
        /// <value>The monitor.</value>
        public IProgressMonitor Monitor { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>The stream flash data.</summary>
        /// <returns>The Stream flash data.</returns>
        public abstract ReturnCode StreamFlashData(LinkedArrayList packetList, ISerialDevice<IPacket> device);

        /// <summary>Parses bootloader response.</summary>
        /// <param name="result">The result.</param>
        /// <returns>BootloaderNaks.</returns>
        protected static BootloaderNaks ByteArrayToBootloaderResponse(byte[] result)
        {
            // Anything other than a single-byte reply, including null, counts as a timeout.
            if (result == null || result.Length != 1)
            {
                return BootloaderNaks.Timeout;
            }

            // The single byte is cast to BootloaderNaks without checking that it is a defined
            // value.
            return (BootloaderNaks)result[0];
        }

        /// <summary>Prints an error.</summary>
        /// <param name="debugAddress">The address under which the error occurred.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        public void PrintErrorStatus(uint debugAddress, string format, params object[] args)
        {
            this.Monitor.ReportFailure(format, args);
        }
        #endregion
    }

    internal class PhoenixBitmapFlasher : BasePhoenixFlasher
    {
        #region Constants and Fields

        /// <summary>The log.</summary>
        private static readonly ILog Log = LogProvider.For<PhoenixBitmapFlasher>();

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="PhoenixBitmapFlasher"/> class.</summary>
        /// <param name="monitor">The progress monitor that will be used to track progress during the flash updater process. this value may be null</param>  
        public PhoenixBitmapFlasher(IProgressMonitor monitor)
        {
            if (monitor == null)
            {
                monitor = new DevNullMonitor();
            }

            this.Monitor = monitor;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the logo index.</summary>
        /// <value>The logo index.</value>
        public int LogoIndex { get; set; }

        /// <summary>Gets or sets the height of the bitmap.</summary>
        /// <value>The height of the bitmap.</value>
        public int BitmapHeight { get; set; }

        /// <summary>Gets or sets the width of the bitmap.</summary>
        /// <value>The width of the bitmap.</value>
        public int BitmapWidth { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>Updates the specified file.</summary>
        /// <returns>The result of the operation.</returns>
        public override async System.Threading.Tasks.Task<ReturnCode> UpdateAsync()
        {
            // Runs the blocking Update on a worker thread; the override awaits it so the caller
            // gets the ReturnCode directly.
            return await System.Threading.Tasks.Task.Factory.StartNew(this.Update);
        }

        /// <summary>Updates this instance.</summary>
        /// <returns><see cref="ReturnCode.Success"/> if the flash was successful, a non-successful return code otherwise.</returns>
        public override ReturnCode Update()
        {
            Log.DebugFormat("Preparing to send Bitmap {0}, Width {1} Height {2}", this.LogoIndex, this.BitmapWidth, this.BitmapHeight);
            // A zero width or height is refused before the header is sent; negative sizes are not
            // checked here.
            if (this.BitmapHeight == 0 || this.BitmapWidth == 0)
            {
                Log.ErrorFormat("Illegal bitmap dimensions: {0}x{1}", this.BitmapWidth, this.BitmapHeight);
                return ReturnCode.IllegalImageSize;
            }

            // Only logo slots 0 to 3 are accepted; anything else is refused before a byte is sent
            // and reported with the image-size code.
            if (this.LogoIndex < 0 || this.LogoIndex > 3)
            {
                Log.ErrorFormat("Illegal bitmap index: {0}", this.LogoIndex);
                return ReturnCode.IllegalImageSize;
            }

            // Takes a fresh packet from the device for the header; each data packet below takes
            // its own, so bytes never carry over between commands.
            var packet = this.SerialDevice.PacketLanguage;

            // Header layout: 0x5D, logo index, then width and height, each as a high byte followed
            // by a low byte.
            packet.Add(new[] { (byte)0x5D });
            packet.Add(new[] { (byte)this.LogoIndex });
            packet.Add(new[] { this.BitmapWidth.WordHighByte() });
            packet.Add(new[] { this.BitmapWidth.WordLowByte() });
            packet.Add(new[] { this.BitmapHeight.WordHighByte() });
            packet.Add(new[] { this.BitmapHeight.WordLowByte() });

            var cmdResult = this.SerialDevice.SendCommand(packet);
            // Data packets are only sent after the header is acknowledged; any other reply ends
            // with ConnectionFailed and the port flag untouched.
            if (cmdResult.GetPacketType() == PacketTypes.Ack)
            {
                // Normally when sending data to a com/serial port - the device will - by means of 
                // a driver - be kept open while any ongoing transmision wishes to continue. For some reason
                // when using a RS232Serial-USB adapter the connection is closed/opened in between each packet -
                // which is a cause of a data-loss. Calling the DoNotClosePort property ensures that 
                // no unnecessary closing/opening of the device are taking place.
                this.SerialDevice.DoNotClosePort = true;
                var result = ReturnCode.Success;
                try
                {
                    var data = this.FileToFlash.GetData();

                    var count = 0;
                    // Splits the bitmap into 48-byte parts in file order; the printer receives
                    // them in the same order.
                    foreach (var part in data.Split(48))
                    {
                        var dataPacket = this.SerialDevice.PacketLanguage;
                        dataPacket.Add(new[] { (byte)0x5E });
                        dataPacket.Add(part);

                        // Bitmap file is divided by 48, with the possibility for
                        // the last part of the file not being 48.
                        if (part.Length != 48)
                        {
                            // Fill the rest of the array with padded zeroes. 
                            // Remember that - for the sake of readability - an array
                            // is fixed by default to zeroes.
                            var padding = new byte[48 - part.Length];
                            // A new byte array is zero-filled by the runtime, so this adds exactly
                            // the missing count of zero bytes.
                            dataPacket.Add(padding);
                        }

                        cmdResult = this.SerialDevice.SendCommand(dataPacket);
                        // The first packet without an Ack stops the upload; packets already sent
                        // are not resent or rolled back.
                        if (cmdResult.GetPacketType() != PacketTypes.Ack)
                        {
                            result = (ReturnCode)(-1);
                            break;
                        }

                        if (Log.IsTraceEnabled())
                        {
                            Log.TraceFormat("Sent flash packet: {0}", count);
                        }

                        // Counts only acknowledged packets, so the trace shows how far the upload
                        // got.
                        count++;
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Error transmitting bitmaps: {0}", ex.Message);
                    result = (ReturnCode)(-1);
                }
                finally
                {
                    // Restored in finally so the port goes back to normal open/close handling even
                    // when a packet fails or an exception is thrown.
                    this.SerialDevice.DoNotClosePort = false;
                }

                return result;
            }

            return ReturnCode.ConnectionFailed;
        }
        #endregion
    }
}
