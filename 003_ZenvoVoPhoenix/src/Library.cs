/*
 * Holds library-wide settings and one-time setup. The static constructor fixes the local database
 * path under the user's local application data folder and turns base-to-universal updates off.
 * Init registers each model type with its byte parser in the shared ParserFactory, and it does
 * this only once no matter how many threads call it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using ZenvoVo.Core;
using ZenvoVo.Phoenix.GamingTicket;
using ZenvoVo.Phoenix.Internal;
using ZenvoVo.Phoenix.PhonePins;

namespace ZenvoVo.Phoenix
{
    public static class Library
    {
        private static readonly object InitLock;
        private static bool s_initialized;

        static Library()
        {
            InitLock = new object();
            // The database file lives in a fixed subfolder of the per-user local application data
            // folder, which the static constructor sets once per process.
            string basePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Example Works", "Phoenix Tools");
            InternalDatabaseLocation = Path.Combine(basePath, "PhoenixTools.db");

            // Should we allow direct upgrades from base firmware to universal firmware
            AllowBaseToUniversalUpdates = false;
        }

        /// <summary>
        /// Gets the version
        /// </summary>
        public static string Version
        {
            get
            {
                // Reads the assembly's file version attribute; if the assembly carries no such
                // attribute, GetCustomAttribute returns null and this getter throws.
                return typeof(Library).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            }
        }

        public static string InternalDatabaseLocation { get; private set; }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public static bool IsDatabaseDisabled { get;  set; }

        public static bool AllowBaseToUniversalUpdates { get; set; }

        /// <summary>
        /// Initializes the library
        /// </summary>
        public static void Init()
        {
            // The lock together with s_initialized makes repeated or concurrent Init calls
            // register the parsers exactly once.
            lock (InitLock)
            {
                if (s_initialized)
                {
                    return;
                }

                // Each Register pairs a model type with the parser that ParserFactory uses to
                // build it from raw bytes, such as Revlev, and BootloaderRevlev with its
                // hundreds-split parser.
                ParserFactory.Instance.Register<GamingTicketLine, GamingTicketLineParser>();
                ParserFactory.Instance.Register<GamingTicketModel, GamingTicketModelParser>();
                ParserFactory.Instance.Register<PhoenixRTC, PhoenixRTCParser>();
                ParserFactory.Instance.Register<Pins, PinParser>();
                ParserFactory.Instance.Register<PinFlashRequest, PinFlashRequestParser>();
                ParserFactory.Instance.Register<PaperSensorLevels, PaperSensorLevelsParser>();
                ParserFactory.Instance.Register<StatusRegister, StatusRegisterParser>();
                ParserFactory.Instance.Register<SerialConfig, PhoenixSerialConfigParser>();
                ParserFactory.Instance.Register<Revlev, RevlevParser>();
                ParserFactory.Instance.Register<BootloaderRevlev, BootloaderRevlevParser>();
                ParserFactory.Instance.Register<SentryPayoutConfig, SentryPayoutConfigParser>();
                ParserFactory.Instance.Register<MultilineParsingConfig, MultilineParsingConfigParser>();
                // Set only after every registration line has run, so an exception partway through
                // leaves the library uninitialized and a later call runs all the registrations
                // again.
                s_initialized = true;
            }
        }
    }
}
