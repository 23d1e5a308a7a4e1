namespace ZenvoVo.Phoenix.Flashing
{
    /// <summary>
    /// Gives the bootloader connection that PTIX firmware is streamed to.
    /// </summary>
    public interface IBootloaderProvider
    {
        /// <summary>Gets a bootloader on <paramref name="portName"/>; check its IsReady.</summary>
        PhoenixBootloader GetBootloader(string portName);
    }

    /// <summary>
    /// EEPROM values of the printer that a firmware stream carries over (see
    /// <see cref="FirmwareStreamGenerator.PTIXBootloaderPhoenix"/>).
    /// </summary>
    internal struct StaticEepromValues
    {
        /// <summary>Gets or sets the serial number.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the security number.</summary>
        public SecurityNumber SecurityNumber { get; set; }
    }

    /// <summary>
    /// One-byte replies of the bootloader to a streamed packet.
    /// </summary>
    internal enum BootloaderNaks : byte
    {
        /// <summary>The packet was taken.</summary>
        Ack = 0xAA,

        /// <summary>The packet was refused.</summary>
        Nak = 0xAC,

        /// <summary>No one-byte reply came (also the serial layer's no-reply marker).</summary>
        Timeout = 0xFF
    }
}
