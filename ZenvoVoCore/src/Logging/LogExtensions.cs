using System;

namespace ZenvoVo.Core.Logging;

/// <summary>
/// The level methods of <see cref="ILog"/>. The plain and <c>*Format</c> forms take a message,
/// formatted with the arguments when any are given; the <c>*Exception</c> forms attach an
/// exception.
/// </summary>
public static class LogExtensions
{
    /// <summary>Whether trace messages are written.</summary>
    public static bool IsTraceEnabled(this ILog logger) => logger.Log(LogLevel.Trace, null);

    /// <summary>Writes a trace message.</summary>
    public static void Trace(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Trace, null, message, args);

    /// <summary>Writes a formatted trace message.</summary>
    public static void TraceFormat(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Trace, null, message, args);

    /// <summary>Writes a debug message.</summary>
    public static void Debug(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Debug, null, message, args);

    /// <summary>Writes a formatted debug message.</summary>
    public static void DebugFormat(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Debug, null, message, args);

    /// <summary>Writes an information message.</summary>
    public static void Info(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Info, null, message, args);

    /// <summary>Writes a formatted information message.</summary>
    public static void InfoFormat(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Info, null, message, args);

    /// <summary>Writes a warning.</summary>
    public static void Warn(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Warn, null, message, args);

    /// <summary>Writes an error message.</summary>
    public static void Error(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Error, null, message, args);

    /// <summary>Writes an error message with the exception that caused it.</summary>
    public static void Error(this ILog logger, Exception exception, string message, params object[] args) => Write(logger, LogLevel.Error, exception, message, args);

    /// <summary>Writes a formatted error message.</summary>
    public static void ErrorFormat(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Error, null, message, args);

    /// <summary>Writes an error message with the exception that caused it.</summary>
    public static void ErrorException(this ILog logger, string message, Exception exception, params object[] args) => Write(logger, LogLevel.Error, exception, message, args);

    /// <summary>Writes a formatted fatal message.</summary>
    public static void FatalFormat(this ILog logger, string message, params object[] args) => Write(logger, LogLevel.Fatal, null, message, args);

    /// <summary>Writes a fatal message with the exception that caused it.</summary>
    public static void FatalException(this ILog logger, string message, Exception exception, params object[] args) => Write(logger, LogLevel.Fatal, exception, message, args);

    private static void Write(ILog logger, LogLevel level, Exception exception, string message, object[] args)
    {
        logger.Log(level, () => message, exception, args);
    }
}
