namespace ZenvoVo.Drivers;

/// <summary>
/// Device drivers the tools can check for and install.
/// </summary>
public enum DriverType
{
    /// <summary>The USB virtual COM port driver the Phoenix printer connects through.</summary>
    Agm4010,
}
