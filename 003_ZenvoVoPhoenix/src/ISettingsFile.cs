using System;
using System.Collections.ObjectModel;
using ZenvoVo.Core;
using ZenvoVo.Phoenix.GamingTicket;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// A legacy layout settings file (.g58, .pts) that the ticket models are built from (see
    /// <see cref="GamingTicketBuilder.FromSettingsFile"/>).
    /// </summary>
    public interface ISettingsFile
    {
        /// <summary>Gets the coin ticket lines.</summary>
        ReadOnlyCollection<string> CoinLines { get; }

        /// <summary>Reads the file; anything but Success means it was refused.</summary>
        ReturnCode Load(string path);

        /// <summary>Gets whether the ticket is enabled.</summary>
        bool GetIsEnabled(GamingTicketTypes type);

        /// <summary>Gets the currency multiplier.</summary>
        int GetMultiplier(GamingTicketTypes type);

        /// <summary>Gets the number of decimal places shown.</summary>
        int GetDecimalPlaces(GamingTicketTypes type);

        /// <summary>Gets the currency symbol.</summary>
        char GetSymbol(GamingTicketTypes type);

        /// <summary>Gets the number of lines.</summary>
        int GetLineCount(GamingTicketTypes type);

        /// <summary>Gets the font size, height and type of each line.</summary>
        ReadOnlyCollection<Tuple<GamingFontSizes, GamingFontHeights, GamingTicketLineTypes>> GetLineConfigs(GamingTicketTypes type);

        /// <summary>Gets the text of each line.</summary>
        ReadOnlyCollection<string> GetLineData(GamingTicketTypes type);
    }
}
