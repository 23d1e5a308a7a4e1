using System;
using System.IO;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Phoenix.GamingTicket;

namespace ZenvoVo.Phoenix.Configuration
{
    /// <summary>
    /// Reads a legacy .pts layout file. It holds what a G58 file holds, but with a currency
    /// symbol and decimal places for each ticket: 16 header lines (printer type; coin, note and
    /// payout symbols as character codes; three multipliers; three decimal places; three enabled
    /// flags; three logo paths), then ten text lines per ticket and ten lines of font size, font
    /// height and line type per ticket: 136 lines in all.
    /// </summary>
    public class PTS : G58
    {
        private const int LineCount = 136;

        /// <summary>
        /// Reads the file; any other number of lines returns SettingsFileReadFail and changes
        /// nothing but LastLoadPath.
        /// </summary>
        public override ReturnCode Load(string path)
        {
            LastLoadPath = path;
            string[] lines = File.ReadAllLines(path);
            if (lines.Length != LineCount)
            {
                return ReturnCode.SettingsFileReadFail;
            }

            PrinterType = ReadInt(lines[0]);
            CoinSymbol = ReadChar(lines[1]);
            NoteSymbol = ReadChar(lines[2]);
            PayoutSymbol = ReadChar(lines[3]);
            CoinDataMultiplier = ReadInt(lines[4]);
            NoteDataMultiplier = ReadInt(lines[5]);
            PayoutDataMultiplier = ReadInt(lines[6]);
            CoinDecimalPlaces = ReadInt(lines[7]);
            NoteDecimalPlaces = ReadInt(lines[8]);
            PayoutDecimalPlaces = ReadInt(lines[9]);
            CoinEnabled = ReadBool(lines[10]);
            NoteEnabled = ReadBool(lines[11]);
            PayoutEnabled = ReadBool(lines[12]);
            Logo1Path = lines[13];
            Logo2Path = lines[14];
            Logo3Path = lines[15];

            var types = new[] { GamingTicketTypes.Coin, GamingTicketTypes.Note, GamingTicketTypes.Payout };
            for (int i = 0; i < types.Length; i++)
            {
                SetLineContents(lines.Skip(16 + i * 10).Take(10), types[i]);
                SetLineContentParameters(lines.Skip(46 + i * 30).Take(30).ToArray().Split(3).Select(b => Tuple.Create(
                    (GamingFontSizes)(byte)ReadInt(b[0]),
                    (GamingFontHeights)(byte)ReadInt(b[1]),
                    (GamingTicketLineTypes)(byte)ReadInt(b[2]))), types[i]);
            }

            return ReturnCode.Success;
        }

        /// <summary>
        /// Writes the layout Load reads: symbols as character codes, flags as 1 or 0 and line
        /// parameters as numbers.
        /// </summary>
        public override ReturnCode Save(string path)
        {
            var types = new[] { GamingTicketTypes.Coin, GamingTicketTypes.Note, GamingTicketTypes.Payout };
            var header = new object[]
            {
                PrinterType, (int)CoinSymbol, (int)NoteSymbol, (int)PayoutSymbol,
                CoinDataMultiplier, NoteDataMultiplier, PayoutDataMultiplier,
                CoinDecimalPlaces, NoteDecimalPlaces, PayoutDecimalPlaces,
                CoinEnabled ? 1 : 0, NoteEnabled ? 1 : 0, PayoutEnabled ? 1 : 0,
                Logo1Path, Logo2Path, Logo3Path,
            };
            File.WriteAllLines(path, header.Select(h => h.ToString())
                .Concat(types.SelectMany(GetLineData))
                .Concat(types.SelectMany(GetLineConfigs).SelectMany(p => new[] { p.Item1.ToString("D"), p.Item2.ToString("D"), p.Item3.ToString("D") })));
            return ReturnCode.Success;
        }
    }
}
