using System;

namespace ZenvoVo.Drivers;

/// <summary>
/// Entry point of the driver helpers.
/// </summary>
public static class Utils
{
    /// <summary>Returns the installer of the driver <paramref name="type"/>.</summary>
    public static DriverInstaller GetDriverInstaller(DriverType type) => type switch
    {
        DriverType.Agm4010 => new DriverInstaller("agm4010.inf"),
        _ => throw new ArgumentOutOfRangeException(nameof(type)),
    };
}
