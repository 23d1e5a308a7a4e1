using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Transport;
using ZenvoVo.Core.Utilities;
using ZenvoVo.IO.SerialDevice;

namespace ZenvoVo.Phoenix.Flashing
{
    /// <summary>
    /// Streams PTIX packets to the bootloader one at a time. Each must be answered with a one-byte
    /// acknowledge; a refusal or no reply sends the same packet again, from a retry budget of 300
    /// shared by all packets (as in LegacyStreamer). At the end the bootloader is told to start the
    /// application (0x65).
    /// </summary>
    internal class PTIXStreamer : PhoenixBaseStreamer
    {
        private const byte BootApplication = 0x65;

        public PTIXStreamer(IProgressMonitor monitor)
        {
            Monitor = monitor ?? new DevNullMonitor();
        }

        public override ReturnCode StreamFlashData(LinkedArrayList packetList, ISerialDevice<IPacket> device)
        {
            int retries = 300;
            int sent = 0;
            device.DoNotClosePort = true;
            try
            {
                packetList.Reset();
                byte[] data = packetList.Value;
                while (data != null)
                {
                    BootloaderNaks reply = ByteArrayToBootloaderResponse(device.SendCommand(device.Package(data))?.GetBytes());
                    if (reply == BootloaderNaks.Ack)
                    {
                        Monitor.ReportProgress((double)++sent / packetList.Count);
                        data = packetList.Next;
                        continue;
                    }

                    PrintErrorStatus(data.Slice(1, 3).BigEndianToUint(), "Bootloader answered {0}", reply.GetEnumName());
                    if (retries-- == 0)
                    {
                        return reply == BootloaderNaks.Timeout ? ReturnCode.NoResponse : ReturnCode.BadResponse;
                    }
                }

                // Cleared first, so the port closes after the last command, as in LegacyStreamer.
                device.DoNotClosePort = false;
                device.SendCommand(BootApplication);
            }
            finally
            {
                device.DoNotClosePort = false;
            }

            Monitor.ReportMessage("Firmware applied");
            return ReturnCode.Good;
        }
    }
}
