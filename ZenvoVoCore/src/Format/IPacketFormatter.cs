namespace ZenvoVo.Core.Format;

/// <summary>
/// Turns packets or raw bytes into the bytes a traffic log stores.
/// </summary>
/// <typeparam name="T">The packet type.</typeparam>
public interface IPacketFormatter<T>
{
    /// <summary>Gets or sets the conversion applied.</summary>
    ByteConversionTypes ConversionType { get; set; }

    /// <summary>Formats the bytes of <paramref name="packet"/>, joined by <paramref name="delimiter"/>.</summary>
    byte[] Format(T packet, string delimiter);

    /// <summary>Formats <paramref name="bytes"/>, joined by <paramref name="delimiter"/>.</summary>
    byte[] Format(byte[] bytes, string delimiter);
}
