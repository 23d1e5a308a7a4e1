namespace ZenvoVo.Core;

/// <summary>
/// A model that a device reply is parsed into (see <see cref="BaseModelParser{T}"/>) and that can
/// be written back as the bytes of a command.
/// </summary>
public interface IParseable
{
    /// <summary>Gets the bytes that carry this model on the wire.</summary>
    byte[] Serialize();
}
