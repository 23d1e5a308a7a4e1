namespace ZenvoVo.Core;

/// <summary>
/// Receives the progress and messages of a long operation (flashing, discovery).
/// </summary>
public interface IProgressMonitor
{
    /// <summary>Reports how far the operation is, as a fraction of the whole.</summary>
    void ReportProgress(double progress);

    /// <summary>Reports a message; <paramref name="format"/> is a composite format string.</summary>
    void ReportMessage(string format, params object[] args);

    /// <summary>Reports a failure; <paramref name="format"/> is a composite format string.</summary>
    void ReportFailure(string format, params object[] args);
}
