namespace ZenvoVo.IO.File;

/// <summary>
/// Helpers for <see cref="FileFormats"/>.
/// </summary>
public static class FileFormat
{
    /// <summary>
    /// Gets the text written between the bytes of a packet: a comma for CSV, a tab for TSV, a space
    /// for TXT and PIN, nothing for BIN.
    /// </summary>
    public static string GetDelimiter(FileFormats format)
    {
        switch (format)
        {
            case FileFormats.CSV:
                return ",";
            case FileFormats.TSV:
                return "\t";
            case FileFormats.TXT:
            case FileFormats.PIN:
                return " ";
            default:
                return string.Empty;
        }
    }
}
