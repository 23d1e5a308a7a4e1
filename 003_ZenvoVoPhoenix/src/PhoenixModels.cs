namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// Printer models; each value is the model byte the printer reports (and a legacy firmware
    /// file carries in the low nibble of its trailer). 0 is an unknown model.
    /// </summary>
    public enum PhoenixModels : byte
    {
        /// <summary>The model could not be read.</summary>
        Unknown = 0,

        /// <summary>TI 1246 OEM printer (no real-time clock).</summary>
        TI_1246_OEM = 1,

        /// <summary>Primero printer (runs CVM7726 firmware).</summary>
        PrimeroPrinter = 2,

        /// <summary>PIN printer.</summary>
        Pin = 3,

        /// <summary>Sentry unit.</summary>
        Sentry = 4,

        /// <summary>Universal printer (bootloader based).</summary>
        Universal = 6,

        /// <summary>Windows USB printer (bootloader based).</summary>
        WindowsUSB = 7,

        /// <summary>S11 PIN printer (bootloader based).</summary>
        S11Pin = 8,

        /// <summary>A printer running the temporary bootloader loader.</summary>
        BootloaderLoader = 9,

        /// <summary>A printer in its bootloader.</summary>
        Bootloader = 10
    }
}
