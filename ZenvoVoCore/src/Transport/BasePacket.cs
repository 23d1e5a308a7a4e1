using System.Collections.Generic;

namespace ZenvoVo.Core.Transport;

/// <summary>
/// Byte storage shared by the packet formats; each format supplies its framing, checks and
/// classification.
/// </summary>
public abstract class BasePacket : IPacket
{
    private readonly List<byte> _bytes;

    /// <summary>Creates a packet holding a copy of <paramref name="data"/>.</summary>
    protected BasePacket(byte[] data)
    {
        _bytes = new List<byte>(data ?? new byte[0]);
    }

    /// <summary>Gets or sets the size of the frame header of this format.</summary>
    public virtual int HeaderSize { get; protected set; }

    /// <inheritdoc/>
    public byte this[int index] => _bytes[index];

    /// <inheritdoc/>
    public int Count => _bytes.Count;

    /// <inheritdoc/>
    public bool IsEmpty => _bytes.Count == 0;

    /// <inheritdoc/>
    public bool IsPackaged { get; protected set; }

    /// <inheritdoc/>
    public void Add(params byte[] data)
    {
        if (data != null)
        {
            _bytes.AddRange(data);
        }
    }

    /// <summary>Inserts <paramref name="data"/> at <paramref name="index"/>.</summary>
    public void Insert(int index, byte[] data) => _bytes.InsertRange(index, data);

    /// <inheritdoc/>
    public void Clear() => _bytes.Clear();

    /// <inheritdoc/>
    public byte[] GetBytes() => _bytes.ToArray();

    /// <inheritdoc/>
    public abstract IPacket Package();

    /// <inheritdoc/>
    public abstract bool Validate();

    /// <inheritdoc/>
    public abstract IPacket ExtractPayload();

    /// <inheritdoc/>
    public abstract PacketTypes GetPacketType();

    /// <inheritdoc/>
    public abstract int GetExpectedPayloadSize();

    /// <inheritdoc/>
    public abstract bool IsSingleByteResponse();

    /// <summary>No exception to the framing by default.</summary>
    public virtual bool IsThisViolatingBasicPacketingLogicButWellAllowItAnyways(IPacket packet) => false;

    /// <summary>The bytes as hex, e.g. "03 FC 01 00".</summary>
    public override string ToString() => GetBytes().ByteArrayToHexString(" ");
}
