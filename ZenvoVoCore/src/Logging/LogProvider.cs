using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ZenvoVo.Core.Logging;

/// <summary>
/// Hands out loggers that write through NLog; the program configures NLog's targets.
/// </summary>
public static class LogProvider
{
    /// <summary>Gets a logger named after <typeparamref name="T"/>.</summary>
    public static ILog For<T>() => GetLogger(typeof(T).FullName);

    /// <summary>Gets a logger named after the class that calls this method.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ILog GetCurrentClassLogger()
    {
        var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
        return GetLogger(type?.FullName ?? nameof(LogProvider));
    }

    /// <summary>Gets the logger with the given name.</summary>
    public static ILog GetLogger(string name) => new NLogLogger(NLog.LogManager.GetLogger(name));

    /// <summary>
    /// Passes messages to an NLog logger.
    /// </summary>
    private sealed class NLogLogger : ILog
    {
        private readonly NLog.Logger _logger;

        public NLogLogger(NLog.Logger logger)
        {
            _logger = logger;
        }

        public bool Log(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            var level = NLog.LogLevel.FromOrdinal((int)logLevel);
            if (!_logger.IsEnabled(level))
            {
                return false;
            }
            if (messageFunc == null)
            {
                return true;
            }

            var args = formatParameters != null && formatParameters.Length > 0 ? formatParameters : null;
            var logEvent = new NLog.LogEventInfo(level, _logger.Name, null, messageFunc(), args, exception);
            _logger.Log(typeof(LogExtensions), logEvent);
            return true;
        }
    }
}
