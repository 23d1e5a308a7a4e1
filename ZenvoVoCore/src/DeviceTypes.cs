namespace ZenvoVo.Core;

/// <summary>
/// The kinds of device a port can be searched for.
/// </summary>
public enum DeviceTypes
{
    /// <summary>A Phoenix printer running its application firmware.</summary>
    Phoenix,

    /// <summary>A Phoenix printer waiting in its bootloader.</summary>
    PhoenixBootloader
}
