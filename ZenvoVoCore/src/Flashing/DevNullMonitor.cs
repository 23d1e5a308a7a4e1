namespace ZenvoVo.Core.Flashing;

/// <summary>
/// A monitor that drops every report, for callers that give none.
/// </summary>
public class DevNullMonitor : IProgressMonitor
{
    /// <inheritdoc/>
    public void ReportProgress(double progress)
    {
    }

    /// <inheritdoc/>
    public void ReportMessage(string format, params object[] args)
    {
    }

    /// <inheritdoc/>
    public void ReportFailure(string format, params object[] args)
    {
    }
}
