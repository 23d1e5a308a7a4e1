namespace PhoenixTools;

/// <summary>
/// Outcome of a screen's Refresh, ApplyDefaults or ApplyOnScreenChanges.
/// </summary>
public enum ScreenActionResult
{
    /// <summary>The screen had nothing to do (for example no printer connected).</summary>
    NoAction,

    /// <summary>The action completed.</summary>
    Success,

    /// <summary>The action failed; the screen has told the user why.</summary>
    Failure,
}
