namespace ZenvoVo.Phoenix.GamingTicket
{
    /// <summary>
    /// The three ticket layouts; the value is the layout number on the wire (1 to 3).
    /// </summary>
    public enum GamingTicketTypes : byte
    {
        /// <summary>
        /// Coin-in ticket.
        /// </summary>
        Coin = 1,

        /// <summary>
        /// Note-in ticket.
        /// </summary>
        Note = 2,

        /// <summary>
        /// Payout ticket.
        /// </summary>
        Payout = 3
    }

    /// <summary>
    /// Font size of a ticket line (sets the line width: 42, 24 or 16 characters).
    /// </summary>
    public enum GamingFontSizes : byte
    {
        /// <summary>
        /// Small font, 42 characters.
        /// </summary>
        Small = 0,

        /// <summary>
        /// Medium font, 24 characters.
        /// </summary>
        Medium = 1,

        /// <summary>
        /// Large font, 16 characters.
        /// </summary>
        Large = 2
    }

    /// <summary>
    /// Font height of a ticket line.
    /// </summary>
    public enum GamingFontHeights : byte
    {
        /// <summary>
        /// Single height.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Double height.
        /// </summary>
        Double = 1
    }

    /// <summary>
    /// What a ticket line holds.
    /// </summary>
    public enum GamingTicketLineTypes : byte
    {
        /// <summary>
        /// Fixed text.
        /// </summary>
        Text = 0,

        /// <summary>
        /// The ticket's amount, formatted with the currency settings.
        /// </summary>
        Data = 1
    }

    /// <summary>
    /// The three logo slots of the printer; the value is the slot number WriteBitmap fills (from 1).
    /// </summary>
    public enum GamingBitmaps
    {
        /// <summary>
        /// Logo slot 1.
        /// </summary>
        GAMING_LOGO_1 = 1,

        /// <summary>
        /// Logo slot 2.
        /// </summary>
        GAMING_LOGO_2 = 2,

        /// <summary>
        /// Logo slot 3.
        /// </summary>
        GAMING_LOGO_3 = 3
    }
}
