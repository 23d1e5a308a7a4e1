/*
 * Timing and cleanup settings for HID handling, plus two presets; each preset getter returns a new
 * instance, so editing one never changes the preset itself.
 */
using System;

namespace ZenvoVo.IO
{
    /// <summary>
    /// A class that provides library options
    /// </summary>
    public class LibraryOptions
    {
        public TimeSpan HidCleanupDelay { get; set; }
        public TimeSpan HidReconnectDelay { get; set; }
        public bool HidFlushStructuresOnEnumError { get; set; }

        public static LibraryOptions Default => new LibraryOptions
        {
            HidCleanupDelay = TimeSpan.Zero,
            HidReconnectDelay = TimeSpan.FromSeconds(1),
            HidFlushStructuresOnEnumError = false
        };

        /// <summary>
        /// Keeps the same reconnect delay as Default, but adds a 250 ms cleanup delay and flushes
        /// structures on enumeration errors.
        /// </summary>
        public static LibraryOptions DockerLinuxStretch => new LibraryOptions
        {
            HidCleanupDelay     = TimeSpan.FromMilliseconds(250),
            HidReconnectDelay   = TimeSpan.FromSeconds(1),
            HidFlushStructuresOnEnumError = true
        };
    }
}
