using System;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Core.Flashing;

/// <summary>
/// A monitor that raises an event for each report (and logs the messages).
/// </summary>
public class ProgressMonitor : IProgressMonitor
{
    private static readonly ILog Log = LogProvider.For<ProgressMonitor>();

    /// <summary>Raised with each progress report.</summary>
    public event EventHandler<FlashProgressEventArgs> OnFlashProgressUpdated;

    /// <summary>Raised with each message or failure report.</summary>
    public event EventHandler<FlashMessageEventArgs> OnFlashMessage;

    /// <inheritdoc/>
    public void ReportProgress(double progress) =>
        OnFlashProgressUpdated?.Invoke(this, new FlashProgressEventArgs(progress));

    /// <inheritdoc/>
    public void ReportMessage(string format, params object[] args) => Report(format, args);

    /// <inheritdoc/>
    public void ReportFailure(string format, params object[] args) => Report(format, args);

    private void Report(string format, object[] args)
    {
        string message = args == null || args.Length == 0 ? format : string.Format(format, args);
        Log.Info(message);
        OnFlashMessage?.Invoke(this, new FlashMessageEventArgs(message));
    }
}

/// <summary>
/// Progress of a flash update.
/// </summary>
public class FlashProgressEventArgs : EventArgs
{
    /// <summary>Creates the arguments.</summary>
    public FlashProgressEventArgs(double progress)
    {
        Progress = progress;
    }

    /// <summary>Gets the progress as a fraction of the whole.</summary>
    public double Progress { get; }
}

/// <summary>
/// A message of a flash update.
/// </summary>
public class FlashMessageEventArgs : EventArgs
{
    /// <summary>Creates the arguments.</summary>
    public FlashMessageEventArgs(string message)
    {
        Message = message;
    }

    /// <summary>Gets the message text.</summary>
    public string Message { get; }
}
