namespace ZenvoVo.Core.Format;

/// <summary>
/// How bytes are turned into text (and text into bytes).
/// </summary>
public enum ByteConversionTypes
{
    /// <summary>The bytes as they are.</summary>
    None,
    /// <summary>Two hex digits per byte.</summary>
    Hex,
    /// <summary>The decimal value of each byte.</summary>
    Dec,
    /// <summary>Each byte read as two BCD digits.</summary>
    FormattedDecimalString,
    /// <summary>One ASCII character per byte.</summary>
    ASCII,
    /// <summary>One ASCII character per byte (the same conversion as <see cref="ASCII"/>).</summary>
    Ascii
}
