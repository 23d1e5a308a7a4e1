namespace ZenvoVo.Core;

/// <summary>
/// Outcome of a device or library operation. Success is 0. Names the callers use for one outcome
/// share one value; every other outcome has its own value.
/// </summary>
public enum ReturnCode
{
    /// <summary>The operation succeeded (the device acknowledged).</summary>
    OK = 0,
    /// <inheritdoc cref="OK"/>
    Ok = OK,
    /// <inheritdoc cref="OK"/>
    Ack = OK,
    /// <inheritdoc cref="OK"/>
    ACK = OK,
    /// <inheritdoc cref="OK"/>
    Success = OK,
    /// <inheritdoc cref="OK"/>
    SUCCESS = OK,
    /// <inheritdoc cref="OK"/>
    Good = OK,

    /// <summary>A queried option is on.</summary>
    BooleanTrue,
    /// <inheritdoc cref="BooleanTrue"/>
    Enabled = BooleanTrue,

    /// <summary>A queried option is off (also: the printer is not paired to a Sentry).</summary>
    BooleanFalse,
    /// <inheritdoc cref="BooleanFalse"/>
    PhoenixNotPaired = BooleanFalse,

    /// <summary>The operation ended without a usable result.</summary>
    None,
    /// <summary>The reply was not the one expected.</summary>
    Unknown,
    /// <inheritdoc cref="Unknown"/>
    UNKNOWN = Unknown,
    /// <summary>An unexpected error occurred.</summary>
    UnknownError,
    /// <summary>The device reported an error.</summary>
    Error,
    /// <summary>A general failure of the program.</summary>
    GeneralError,
    /// <summary>The operation failed.</summary>
    Fail,
    /// <inheritdoc cref="Fail"/>
    RETURN_CODE_FAIL = Fail,
    /// <summary>The device refused the command.</summary>
    Nack,
    /// <summary>The device does not know the command.</summary>
    Unsupported,
    /// <summary>The firmware does not implement the function.</summary>
    NotImplemented,
    /// <inheritdoc cref="NotImplemented"/>
    NotSupported = NotImplemented,
    /// <summary>The firmware version lacks the feature.</summary>
    FeatureNotSupportForVersion,
    /// <inheritdoc cref="FeatureNotSupportForVersion"/>
    RETURN_CODE_MISSING_FEATURE = FeatureNotSupportForVersion,
    /// <summary>The printer reports it is not calibrated.</summary>
    RETURN_CODE_CALIBRATION_ERROR,
    /// <summary>No reply arrived in time.</summary>
    Timeout,
    /// <summary>The device did not respond.</summary>
    NoResponse,
    /// <summary>The port is not connected.</summary>
    NotConnected,
    /// <summary>The connection could not be made.</summary>
    ConnectionFailed,
    /// <summary>The device sent an invalid reply.</summary>
    BadResponse,
    /// <summary>The request was rejected as malformed.</summary>
    BadRequest,
    /// <summary>The retry budget ran out.</summary>
    ToManyRetries,
    /// <summary>The image or firmware does not fit the device.</summary>
    Incompatible,
    /// <summary>A checksum did not match.</summary>
    InvalidChecksum,
    /// <summary>A reply could not be parsed.</summary>
    ParsingIssue,
    /// <summary>An argument is not valid.</summary>
    IllegalArgument,
    /// <summary>A required object was null.</summary>
    NullPtrError,
    /// <summary>No ticket was given.</summary>
    NullTicket,
    /// <summary>The image has the wrong size.</summary>
    IllegalImageSize,
    /// <summary>The bitmap dimensions are not allowed.</summary>
    InvalidBitmapDimensions,
    /// <summary>The file does not exist.</summary>
    FileNotFound,
    /// <summary>The file could not be read or written.</summary>
    RETURN_CODE_FILE_ERROR,
    /// <summary>The settings file could not be read.</summary>
    SettingsFileReadFail
}
