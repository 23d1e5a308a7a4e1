using System;

namespace ZenvoVo.IO.UART;

/// <summary>
/// Specifies the manner in which ports are filtered.
/// The serial device could also be a com0com or a modem.
/// Use this to filter such entries in the port list.
/// </summary>
[Flags]
public enum PortFilters
{
    /// <summary>
    /// Includes all ports including devices which may not be real.
    /// For example, a modem.
    /// </summary>
    None = 0,
    /// <summary>
    /// Filter out Virtual com port entries
    /// </summary>
    Com0Com = 1,
    /// <summary>
    /// Filter out Intel management entries
    /// </summary>
    IntelMgmt = 2,
    /// <summary>
    /// Filter out Modems
    /// </summary>
    Modem = 4
}
