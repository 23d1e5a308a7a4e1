/*
 * Declares streaming a linked list of flash packets to a serial device, reporting progress through
 * Monitor.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using ZenvoVo.Core.Utilities;
using ZenvoVo.IO.SerialDevice;

namespace ZenvoVo.IO;

public interface IStreamer
{
    IProgressMonitor Monitor { get; set; }

    ReturnCode StreamFlashData(LinkedArrayList packetList, ISerialDevice<IPacket> device);
}
