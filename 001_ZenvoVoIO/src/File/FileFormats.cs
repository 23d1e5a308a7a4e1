namespace ZenvoVo.IO.File;

/// <summary>
/// ZenvoVo supports several file formats for read/write operations.
/// Use this enumeration to set the file format.
/// </summary>
public enum FileFormats
{
    /// <summary>
    /// Binary mode where the data is stored with EndOfPacket symbols shifted by 128 to tell
    /// the EOP apart from the mathematically valid data computed using the protocol.
    /// </summary>
    BIN,

    /// <summary>
    /// Logs the Rx/Tx in a CSV format so it can be later analyzed via spreadsheets etc
    /// </summary>
    CSV,

    /// <summary>
    /// Logs the data in a Tab Separated format
    /// </summary>
    TSV,

    /// <summary>
    /// Logs the data in a text file format see https://en.wikipedia.org/wiki/Text_file
    /// </summary>
    TXT,

    /// <summary>
    /// Writes a log file in ASCII encoded format (see https://www.codeguru.com/csharp/understanding-ascii-encoding-in-c-an-introduction/).
    /// <para>This log-format converts the incoming RX bytes and outgoing TX bytes into an Ascii encoded characters (https://www.ascii-code.com/)</para>
    /// <para>All non-ascii bytes are converted to <code>\xXX</code>  format where XX is the hex-code of the value of the byte.</para>
    /// </summary>
    PIN
}
