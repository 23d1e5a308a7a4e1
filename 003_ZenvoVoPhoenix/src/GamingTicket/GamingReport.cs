namespace ZenvoVo.Phoenix.GamingTicket
{
    using System;

    using ZenvoVo.Core;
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
}
