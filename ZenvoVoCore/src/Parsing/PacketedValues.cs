namespace ZenvoVo.Core;

/// <summary>A reply that carries one text value.</summary>
public class PacketedString
{
    /// <summary>Gets the text; empty when the reply had none.</summary>
    public string Value { get; internal set; } = string.Empty;
}

/// <summary>A reply that carries one byte.</summary>
public class PacketedByte
{
    /// <summary>Gets the byte, or null when the reply was not exactly one byte.</summary>
    public byte? Value { get; internal set; }
}

/// <summary>A reply that carries one unsigned big-endian number of one to four bytes.</summary>
public class PacketedInteger
{
    /// <summary>Gets the number, or null when the reply was empty or longer than four bytes.</summary>
    public uint? Value { get; internal set; }
}

/// <summary>A reply that is a plain acknowledge or refusal.</summary>
public class ParseableReturnCode
{
    /// <summary>Gets the outcome the reply stands for.</summary>
    public ReturnCode Value { get; internal set; }
}

internal class PacketedStringParser : BaseModelParser<PacketedString>
{
    /// <summary>ASCII text; trailing NUL padding is dropped.</summary>
    public override PacketedString Parse(byte[] data) =>
        new PacketedString { Value = (data ?? new byte[0]).GetString().TrimEnd('\0') };
}

internal class PacketedByteParser : BaseModelParser<PacketedByte>
{
    public override PacketedByte Parse(byte[] data) =>
        new PacketedByte { Value = data != null && data.Length == 1 ? data[0] : (byte?)null };
}

internal class PacketedIntegerParser : BaseModelParser<PacketedInteger>
{
    public override PacketedInteger Parse(byte[] data) =>
        new PacketedInteger { Value = data != null && data.Length >= 1 && data.Length <= 4 ? data.BigEndianToUint() : (uint?)null };
}

internal class ParseableReturnCodeParser : BaseModelParser<ParseableReturnCode>
{
    /// <summary>
    /// The one-byte replies of the device protocol: 0xAA acknowledge, 0xAC refusal, 0xFF (the
    /// serial layer's no-reply marker) or nothing at all; anything else is Unknown.
    /// </summary>
    public override ParseableReturnCode Parse(byte[] data)
    {
        if (data == null || data.Length == 0 || (data.Length == 1 && data[0] == 0xFF))
        {
            return new ParseableReturnCode { Value = ReturnCode.NoResponse };
        }

        if (data.Length != 1)
        {
            return new ParseableReturnCode { Value = ReturnCode.Unknown };
        }

        return new ParseableReturnCode { Value = data[0] == 0xAA ? ReturnCode.Ack : data[0] == 0xAC ? ReturnCode.Nack : ReturnCode.Unknown };
    }
}
