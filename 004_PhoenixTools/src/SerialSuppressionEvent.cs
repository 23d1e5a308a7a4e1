using System;

namespace PhoenixTools;

/// <summary>
/// Sent by a screen that opens or restarts the printer itself (flashing, for example): while
/// <see cref="SuppressErrors"/> is set, serial errors are still logged but do not mark the printer
/// disconnected.
/// </summary>
public class SerialSuppressionEvent : EventArgs
{
    /// <summary>Gets or sets whether serial errors are suppressed.</summary>
    public bool SuppressErrors { get; set; }
}
