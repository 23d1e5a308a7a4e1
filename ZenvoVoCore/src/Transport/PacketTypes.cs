namespace ZenvoVo.Core.Transport;

/// <summary>
/// What a received packet is. Names the callers use for one kind of reply share one value; kinds
/// that a switch tells apart have their own value.
/// </summary>
public enum PacketTypes
{
    /// <summary>A framed data reply.</summary>
    Normal = 0,
    /// <inheritdoc cref="Normal"/>
    Unknown = Normal,

    /// <summary>The device acknowledged the command.</summary>
    Ack = 1,
    /// <inheritdoc cref="Ack"/>
    ACK = Ack,
    /// <inheritdoc cref="Ack"/>
    Ok = Ack,
    /// <inheritdoc cref="Ack"/>
    Broadcast = Ack,

    /// <summary>The device refused the command (or the data).</summary>
    Nack = 2,
    /// <inheritdoc cref="Nack"/>
    NAK = Nack,
    /// <inheritdoc cref="Nack"/>
    Fail = Nack,

    /// <summary>Nothing usable arrived (no bytes, or the no-reply / waiting marker).</summary>
    Empty = 3,
    /// <inheritdoc cref="Empty"/>
    NoResponse = Empty,

    /// <summary>The device acknowledged a repeated packet.</summary>
    ByteRepeat = 4,

    /// <summary>The bytes do not form a valid frame.</summary>
    Invalid = 5,

    /// <summary>The device reported an error.</summary>
    Error = 6,

    /// <summary>The device rejected the request as out of sequence.</summary>
    BadRequest = 7
}
