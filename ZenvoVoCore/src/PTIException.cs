using System;

namespace ZenvoVo.Core;

/// <summary>
/// Raised by the library when a device or driver operation cannot be carried out.
/// </summary>
public class PTIException : Exception
{
    /// <summary>Creates the exception with a message.</summary>
    public PTIException(string message) : base(message)
    {
    }

    /// <summary>Creates the exception with a message and the exception that caused it.</summary>
    public PTIException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
