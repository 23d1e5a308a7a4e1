namespace ZenvoVo.Core.Transport;

/// <summary>
/// A packet of the device's wire protocol: a growing list of bytes that the implementation frames
/// (<see cref="Package"/>), checks (<see cref="Validate"/>), unframes (<see cref="ExtractPayload"/>)
/// and classifies (<see cref="GetPacketType"/>).
/// </summary>
public interface IPacket
{
    /// <summary>Gets the byte at <paramref name="index"/>.</summary>
    byte this[int index] { get; }

    /// <summary>Gets the number of bytes.</summary>
    int Count { get; }

    /// <summary>Gets whether the packet holds no bytes.</summary>
    bool IsEmpty { get; }

    /// <summary>Gets whether the bytes are framed for the wire.</summary>
    bool IsPackaged { get; }

    /// <summary>Appends bytes.</summary>
    void Add(params byte[] data);

    /// <summary>Removes all bytes.</summary>
    void Clear();

    /// <summary>Gets a copy of the bytes.</summary>
    byte[] GetBytes();

    /// <summary>Frames the bytes for the wire and returns the packet.</summary>
    IPacket Package();

    /// <summary>Checks the framing of a received packet.</summary>
    bool Validate();

    /// <summary>Returns the payload of a framed packet as a new, unframed packet.</summary>
    IPacket ExtractPayload();

    /// <summary>Classifies the packet (acknowledge, refusal, data, ...).</summary>
    PacketTypes GetPacketType();

    /// <summary>Gets how many more bytes the header read so far announces, or -1 when unknown.</summary>
    int GetExpectedPayloadSize();

    /// <summary>Gets whether the packet is a complete one-byte reply.</summary>
    bool IsSingleByteResponse();

    /// <summary>
    /// Gets whether this reply is accepted as it is for the command <paramref name="packet"/>,
    /// although it does not follow the usual framing.
    /// </summary>
    bool IsThisViolatingBasicPacketingLogicButWellAllowItAnyways(IPacket packet);
}
