using ZenvoVo.Core.Transport;

namespace ZenvoVo.Core;

/// <summary>
/// Turns the payload of a device reply into a <typeparamref name="T"/> model.
/// </summary>
public abstract class BaseModelParser<T>
{
    /// <summary>Parses the reply bytes; each parser decides what a malformed reply gives.</summary>
    public abstract T Parse(byte[] data);

    /// <summary>
    /// Parses the bytes of <paramref name="packet"/>. No packet (no reply) is parsed as an empty
    /// reply.
    /// </summary>
    public T Parse(IPacket packet) => Parse(packet?.GetBytes() ?? new byte[0]);
}
