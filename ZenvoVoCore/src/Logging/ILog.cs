using System;

namespace ZenvoVo.Core.Logging;

/// <summary>
/// A logger. The level methods (Debug, InfoFormat, ErrorException, ...) are extension methods in
/// <see cref="LogExtensions"/>.
/// </summary>
public interface ILog
{
    /// <summary>
    /// Writes a message at the given level. With a null <paramref name="messageFunc"/> nothing is
    /// written and the result tells whether the level is enabled.
    /// </summary>
    /// <param name="logLevel">The level.</param>
    /// <param name="messageFunc">Gives the message text (a format string when
    /// <paramref name="formatParameters"/> are given).</param>
    /// <param name="exception">An exception to attach, or null.</param>
    /// <param name="formatParameters">Values for the format string.</param>
    /// <returns>Whether the level is enabled.</returns>
    bool Log(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
}

/// <summary>
/// Log levels, from the most detailed to the most severe.
/// </summary>
public enum LogLevel
{
    /// <summary>Detailed tracing.</summary>
    Trace,
    /// <summary>Debugging detail.</summary>
    Debug,
    /// <summary>Normal information.</summary>
    Info,
    /// <summary>Something unexpected that the program handles.</summary>
    Warn,
    /// <summary>A failed operation.</summary>
    Error,
    /// <summary>A failure that stops the operation or program.</summary>
    Fatal
}
