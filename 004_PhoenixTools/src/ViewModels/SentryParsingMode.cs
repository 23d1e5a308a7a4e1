namespace PhoenixTools.ViewModels;

/// <summary>
/// How the Sentry finds the payout amount on a ticket.
/// </summary>
public enum SentryParsingMode
{
    /// <summary>Standard parsing (custom parsing off): the amount is on the fifth line.</summary>
    Standard = 0,

    /// <inheritdoc cref="Standard"/>
    Default = Standard,

    /// <summary>The amount follows the keyword after skipping a number of its occurrences.</summary>
    Skip,

    /// <summary>The amount is on a given line.</summary>
    Exact,
}
