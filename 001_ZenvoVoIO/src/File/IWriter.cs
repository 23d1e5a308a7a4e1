/*
 * Records received and transmitted traffic, given as packets or raw bytes, through a sink that
 * exposes its packet formatter.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.IO.File;

public interface IWriter
{
    /// <inheritdoc cref="IPacketFormatter{T}"/>
    IPacketFormatter<IPacket> Visualizer { get; }

    void WriteRx(IPacket packet);
    void WriteTx(IPacket packet);
    void WriteRx(byte[] packet);
    void WriteTx(byte[] packet);
}
