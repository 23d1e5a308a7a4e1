namespace ZenvoVo.Phoenix.GamingTicket
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ZenvoVo.Core;
    using ZenvoVo.Core.Logging;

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
}
