using NLog;
using ZenvoVo.Core;

namespace PhoenixTools;

/// <summary>
/// Receives the reports of a printer discovery and writes them to the program's log.
/// </summary>
public class PrinterDiscoveryReporter : IProgressMonitor
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <inheritdoc/>
    public void ReportProgress(double progress)
    {
        Logger.Debug("Discovery progress: {0:P0}", progress);
    }

    /// <inheritdoc/>
    public void ReportMessage(string format, params object[] args)
    {
        Logger.Info(Format(format, args));
    }

    /// <inheritdoc/>
    public void ReportFailure(string format, params object[] args)
    {
        Logger.Warn(Format(format, args));
    }

    private static string Format(string format, object[] args) =>
        args == null || args.Length == 0 ? format : string.Format(format, args);
}
