namespace PhoenixTools;

/// <summary>
/// State of the connection to the printer, as <see cref="ExclusiveDiscovery"/> and ghost mode set it.
/// </summary>
public enum ConnectionStates
{
    /// <summary>No printer is connected.</summary>
    Disconnected,

    /// <summary>A discovery is searching the ports.</summary>
    Scanning,

    /// <summary>A printer (or its bootloader) was found and answered.</summary>
    Connected,

    /// <summary>Ghost mode is on: screens act as if a printer were connected.</summary>
    GhostConnected,

    /// <summary>Ghost mode was turned off.</summary>
    Offline,
}
