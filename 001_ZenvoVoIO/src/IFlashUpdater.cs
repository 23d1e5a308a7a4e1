/*
 * Declares flashing a BinaryFile onto a serial device with progress monitoring, run synchronously
 * or as a task returning a ReturnCode.
 */
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using ZenvoVo.IO.SerialDevice;

namespace ZenvoVo.IO;

public interface IFlashUpdater
{
    IProgressMonitor Monitor { get; set; }
    ISerialDevice<IPacket> SerialDevice { get; set; }
    BinaryFile FileToFlash { get; set; }

    ReturnCode Update();
    Task<ReturnCode> UpdateAsync();
}
