namespace ZenvoVo.Phoenix.Internal
{
    using System;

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
                return EpochYear.Year;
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
