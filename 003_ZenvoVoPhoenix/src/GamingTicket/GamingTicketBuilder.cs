namespace ZenvoVo.Phoenix.GamingTicket
{
    using System.Collections.Generic;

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
}
