namespace ZenvoVo.IO.UART;

/// <summary>
/// Defines the underlying serial library for the UART for ZenvoVo
/// </summary>
public enum SerialLibraries
{
    /// <summary>
    /// Microsoft Serial library avoids the dependence on FTDI and other OEM
    /// vendors for providing serial deivces.
    /// </summary>
    Microsoft
}
