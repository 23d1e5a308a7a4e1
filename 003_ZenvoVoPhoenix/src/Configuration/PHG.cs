/*
 * Holds printer and ticket settings that are stored as JSON and read with Newtonsoft.Json. Load
 * deserializes the file, runs Sanitize to replace null members and clamp SentryDigits, then
 * decodes each Logos entry into Bitmaps, which is excluded from JSON. A missing file or any
 * exception during these steps yields a fresh instance from New instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;
using ZenvoVo.Core.Logging;
using ZenvoVo.Imaging;
using ZenvoVo.Phoenix.GamingTicket;

namespace ZenvoVo.Phoenix.Configuration
{
    public sealed class PHG
    {
        private const int SchemaVersion = 7;
        private static readonly ILog Log = LogProvider.For<PHG>();

        public PHG()
        {
            // Newtonsoft runs this constructor before applying JSON values, so a file without a
            // Version keeps SchemaVersion, 7.
            Version = SchemaVersion;
            BaudRate = BaudRates.B9600;
            Tickets = new List<GamingTicketModel>();
            Logos = new List<string>();
            SourceLogos = new List<string>();
            EscapePosConfiguration = new EscPosOptions(true, true, true);
            SentryPayoutConfiguration = null;
            MultilineParsingConfig = null;
            Bitmaps = new List<BasePrintLogo>(3);
            SentryDigits = 6;
        }

        public int Version { get; set; }
        public List<GamingTicketModel> Tickets { get; set; }
        public List<string> Logos { get; set; }
        [JsonIgnore]
        public List<BasePrintLogo> Bitmaps { get; private set; }

        public List<string> SourceLogos { get; set; }

        public bool DoubleHeightEnabled { get; set; }

        /// <summary>
        /// With Populate, a JSON document that lacks BaudRate gets the DefaultValue assigned during
        /// deserialization.
        /// </summary>
        [DefaultValue(BaudRates.B9600)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public BaudRates BaudRate { get; set; } = BaudRates.B9600;

        public EscPosOptions EscapePosConfiguration { get; set; } = new EscPosOptions(true, true, true);

        public bool WhiteSpaceTruncation { get; set; }

        public bool ErrorOut { get; set; }

        public bool BluebirdMode { get; set; }

        public bool ShiftMode { get; set; }

        public int SentryDigits { get; set; }

        public bool TwentyFourHourClock { get; set; }

        public bool HideBanillaPreSentryKeyword { get; set; }

        public bool MinuteResolutionTimestampEnabled { get; set; }


        public MultilineParsingConfig MultilineParsingConfig { get; set; }


        [DefaultValue(Parities.None)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public Parities SerialParity { get; set; }

        public SentryPayoutConfig SentryPayoutConfiguration { get; set; }

        /// <summary>
        /// Runs after deserialization because JSON can set any list or object to null. Null Logos
        /// and SourceLogos each become three empty strings. Bitmaps is rebuilt empty so that Load
        /// adds one bitmap per Logos entry. A SentryDigits value outside 0 to 6, such as 9 or -1,
        /// resets to 6.
        /// </summary>
        private void Sanitize()
        {
            if (Tickets == null)
            {
                Tickets = new List<GamingTicketModel>();
            }

            if (Logos == null)
            {
                Logos = new List<string>();
                Logos.AddRange(new[] { string.Empty, string.Empty, string.Empty });
            }

            if (SourceLogos == null)
            {
                SourceLogos = new List<string>();
                SourceLogos.AddRange(new[] { string.Empty, string.Empty, string.Empty });
            }

            if (SentryPayoutConfiguration == null)
            {
                SentryPayoutConfiguration = new SentryPayoutConfig(false, false, 0, 0, null);
            }

            if (MultilineParsingConfig == null)
            {
                MultilineParsingConfig = new MultilineParsingConfig(false, null, null);
            }

            Bitmaps = new List<BasePrintLogo>(3);

            if (SentryDigits < 0 || SentryDigits > 6)
            {
                SentryDigits = 6;
            }
        }

        [Obsolete("New() is obsolete, please use constructor")]
        public static PHG New()
        {
            return new PHG
            {
                Tickets = new List<GamingTicketModel>(),
                Logos = new List<string>(),
                SourceLogos = new List<string>(),
                SentryPayoutConfiguration = new SentryPayoutConfig(false, false, 0, 0, null)
            };
        }

        public static PHG Load(string path)
        {
            if (!File.Exists(path))
            {
                return New();
            }

            try
            {
                var json = File.ReadAllText(path);
                // A null result, as from the JSON text null, makes the Sanitize call throw, and
                // the catch turns that into a default instance.
                var p = JsonConvert.DeserializeObject<PHG>(json);
                p.Sanitize();

                foreach (var logo in p.Logos)
                {
                    // Bitmaps follows Logos index for index. If decoding throws for any entry, the
                    // catch discards the whole load.
                    p.Bitmaps.Add(BasePrintLogo.NewFromBase64String(logo));
                }

                return p;
            }
            catch (Exception e)
            {
                Log.ErrorException("Failed to read PHG file", e);
                return New();
            }
        }
    }
}
