/*
 * Defines the shared base for printer drivers. Subclasses supply the serial device, the blocking
 * command methods and raw packet sending; this class adds open, close and dispose over that
 * device, a lock-guarded IsLocked flag, Task wrappers that run each blocking command on a
 * background task, and a mapping from a response packet's type to a ReturnCode.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Transport;
using ZenvoVo.IO.SerialDevice;
using ZenvoVo.IO.UART;
using ZenvoVo.Core.Flashing;

namespace ZenvoVo.Phoenix
{
    public abstract class BasePrinter : IDisposable
    {
        /// <summary>
        /// Lock object that both the IsLocked getter and setter take, so reads and writes of
        /// _mIsLocked never interleave.
        /// </summary>
        private readonly object _mIsLockedSync = new object();
        private volatile bool _mIsLocked;

        internal abstract TimeSpan WorstCaseDelay { get; }

        protected BasePrinter()
        {
        }

        /// <summary>
        /// Set only by subclasses. PortName, Open and Close dereference it without a null check, so
        /// a subclass must assign it before any of them is called; Dispose tolerates null.
        /// </summary>
        public ISerialDevice<IPacket> SerialDevice { get; protected set; }

        public string PortName => SerialDevice.PortName ?? string.Empty;

        public bool IsLocked
        {
            get
            {
                lock (_mIsLockedSync)
                {
                    return _mIsLocked;
                }
            }
            protected set
            {
                lock (_mIsLockedSync)
                {
                    _mIsLocked = value;
                }
            }
        }

        public void Dispose()
        {
            SerialDevice?.Dispose();
        }

        public bool Open()
        {
            return SerialDevice.Start();
        }

        public bool Close()
        {
            return SerialDevice.Stop();
        }

        public Task<ReturnCode> SetSerialNumberAsync(string serialNumber)
        {
            // Each async wrapper queues the matching abstract blocking method with
            // Task.Factory.StartNew and returns that task. The caller's thread is not blocked, and
            // an exception from the method surfaces through the task.
            return Task.Factory.StartNew(() =>
            {
                return SetSerialNumber(serialNumber);
            });
        }

        public Task<string> GetSerialNumberAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return GetSerialNumber();
            });
        }

        public Task<ReturnCode> RebootAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                return Reboot();
            });
        }

        public Task<ReturnCode> FlashUpdateAsync(string path, IProgressMonitor monitor)
        {
            return Task.Factory.StartNew(() =>
            {
                return FlashUpdate(path, monitor);
            });
        }

        public Task<ReturnCode> FlashUpdateAsync(byte[] bytes, string firmwareName, IProgressMonitor monitor)
        {
            return Task.Factory.StartNew(() =>
            {
                return FlashUpdate(bytes, firmwareName, monitor);
            });
        }

        public abstract ReturnCode SetSerialNumber(string serialNumber);
        public abstract string GetSerialNumber();

        public abstract ReturnCode Reboot();

        public abstract ReturnCode FlashUpdate(string path, IProgressMonitor monitor);
        public abstract ReturnCode FlashUpdate(byte[] bytes, string firmwareName, IProgressMonitor monitor);

        internal abstract IPacket SendRaw(byte cmd, params byte[] payload);
        internal abstract IPacket SendRaw(TimeSpan delay, byte cmd, params byte[] payload);

        /// <summary>
        /// Maps a response packet to a ReturnCode. Ack, Unknown, Error and Nack map to Ack,
        /// Unsupported, Error and Nack. A null packet, or any other packet type, yields the unnamed
        /// value (ReturnCode)(-1), so callers must not assume the result is a named member.
        /// </summary>
        internal static ReturnCode TranslatePacketResponse(IPacket packet)
        {
            if (packet == null)
            {
                return (ReturnCode)(-1);
            }

            switch (packet.GetPacketType())
            {
                case PacketTypes.Ack:
                    return ReturnCode.Ack;

                case PacketTypes.Unknown:
                    return ReturnCode.Unsupported;

                case PacketTypes.Error:
                    return ReturnCode.Error;

                case PacketTypes.Nack:
                    return ReturnCode.Nack;

                default:
                    return (ReturnCode)(-1);
            }
        }
    }
}
