/*
 * Drives a serial device through a framed request/response packet protocol, using packet type T to
 * build commands and parse replies over an ICommPort created from a SerialPortBuilder. Send
 * methods package the packet, open the port, record it as the last command and write its bytes;
 * SendCommand then reads one framed reply through InternalRead. Unless DoNotClosePort is set,
 * every send and read closes the port again in a finally block, so each exchange reopens it.
 * Timeouts and IO errors are logged and reported through OnSerialError, IO errors also close the
 * port, and callers get placeholder packets rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ZenvoVo.Core.Transport;
using ZenvoVo.IO.UART;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.IO.SerialDevice
{
    /// <summary>
    /// T must support new T() because every packet, outgoing or reply, is a fresh T.
    /// </summary>
    [DebuggerDisplay("PortName = {PortName}, IsConnected = {IsConnected}")]
    public class PTILegacyDevice<T> : ISerialDevice<IPacket>, IDisposable where T : IPacket, new()
    {
        private readonly SerialPortBuilder _builder;
        /// <summary>
        /// Null when the constructor received a null builder; members then return false, zero, null
        /// or an empty result, or only log an error.
        /// </summary>
        private readonly ICommPort _port;

        public event EventHandler<IOErrorEventArgs> OnSerialError;
        /// <summary>
        /// Raises the event only when it has subscribers, with this device as the sender.
        /// </summary>
        void RaiseSerialError(IOErrorEventArgs args) { OnSerialError?.Invoke(this, args); }

        /// <summary>
        /// Each read of this property creates a new, empty packet, so callers never share an
        /// instance.
        /// </summary>
        public IPacket PacketLanguage => new T();
        /// <summary>
        /// Wraps raw bytes in a new T without packaging or sending them.
        /// </summary>
        public IPacket Package(params byte[] data)
        {
            var packet = new T();
            packet.Add(data);
            return packet;
        }
        public string PortName => _builder?.Name;
        public bool IsConnected => _port?.IsOpen ?? false;
        public TimeSpan ReadDelay
        {
            get => _port?.ReadDelay ?? TimeSpan.Zero;
            // Ignored when there is no port; the value bounds the wait in InternalRead for the
            // first reply byte.
            set { if (_port != null) { _port.ReadDelay = value; } }
        }

        /// <summary>
        /// When true, sends and reads leave the port open instead of calling Stop in their finally
        /// blocks.
        /// </summary>
        public bool DoNotClosePort { get; set; }

        // cache the last command sent to the port for reference
        private IPacket _lastCommand;

        /// <summary>
        /// The port is built once here and kept for the device's lifetime; Dispose releases it.
        /// </summary>
        public PTILegacyDevice(SerialPortBuilder builder)
        {
            if (builder != null)
            {
                _builder = builder;
                _port = builder.Build();
            }
        }

        public bool HasReadDataAvailable => (_port?.BytesAvailable ?? 0) > 0;
        public int AvailableBytes => _port?.BytesAvailable ?? 0;

        public virtual IPacket SendCommand(byte cmd)
        {
            var p = PacketLanguage;
            p.Add(new[] { cmd });
            return SendCommand(p);
        }
        /// <summary>
        /// The command byte goes first, then the arguments in order; for example, cmd 0x10 with
        /// args 1 and 2 gives body bytes 10 01 02 before T packages them.
        /// </summary>
        public virtual IPacket SendCommand(byte cmd, params byte[] args)
        {
            var p = PacketLanguage;
            p.Add(new[] { cmd });
            p.Add(args);
            return SendCommand(p);
        }
        public virtual IPacket SendCommand(IPacket packet)
        {
            return InternalSendDataGetResp(packet);
        }

        /// <summary>
        /// Returns whatever the port's Open returns. An UnauthorizedAccessException is reported as
        /// AlreadyOpen and an IOException as IOException, and both yield false; other exceptions
        /// reach the caller.
        /// </summary>
        public virtual bool Start()
        {
            if (_port != null)
            {
                try
                {
                    return _port.Open();
                }
                catch (UnauthorizedAccessException)
                {
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.AlreadyOpen));
                    Log.Error("Failed to open port because it is already open, perhaps by another application!");
                }
                catch (IOException)
                {
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.IOException));
                    Log.Error("Failed to open the port, the device is unstable. Please cycle device power");
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only after a clean close. An IOException raises the IOException event and
        /// any other error is only logged; both give false, and so does a missing port.
        /// </summary>
        public virtual bool Stop()
        {
            if (_port != null)
            {
                try
                {
                    _port.Close();
                    return true;
                }
                catch (IOException)
                {
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.IOException));
                    Log.Error("Unclean port close (probably a virtual comm port). If you are having trouble connecting, try unplugging the USB connection and plugging it back in.");
                    return false;
                }
                catch (Exception ex)
                {
                    Log.FatalException("Failed to close port", ex);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the port if needed and discards both buffers. Unlike the send paths, it leaves the
        /// port open afterwards, and errors are only logged.
        /// </summary>
        public void Flush()
        {
            if (_port != null)
            {
                try
                {
                    if (_port.Open())
                    {
                        _port.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Log.FatalException("Failed to flush port", ex);
                }
            }
        }

        /// <summary>
        /// Uses the same byte layout as SendCommand(cmd, args), but reads no reply.
        /// </summary>
        public void Write(byte cmd, params byte[] args)
        {
            var p = PacketLanguage;
            p.Add(new[] { cmd });
            p.Add(args);
            Write(p);
        }
        public void Write(IPacket packet)
        {
            InternalSendData(packet);
        }

        /// <summary>
        /// Reads one framed reply through the same path SendCommand uses, including the wait, the
        /// validation and the closing of the port.
        /// </summary>
        public IPacket ReadAvailable()
        {
            return InternalRead();
        }

        /// <summary>
        /// Writes the bytes exactly as given, without packaging and without opening or closing the
        /// port; failures are logged and swallowed.
        /// </summary>
        public void WriteBytes(params byte[] data)
        {
            try
            {
                _port.Write(data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to write bytes");
            }
        }

        /// <summary>
        /// Returns null when nothing is buffered, when the read yields no byte, or when the read
        /// throws.
        /// </summary>
        public byte? ReadByte()
        {
            if (!HasReadDataAvailable) return null;
            try
            {
                var data = _port.ReadN(1);
                if (data == null || data.Length == 0)
                {
                    return null;
                }
                return data[0];
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read byte");
                return null;
            }

        }

        /// <summary>
        /// Makes len single-byte reads. An empty read is skipped but still uses one of the len
        /// attempts, and an exception stops the loop and returns the bytes read so far: for
        /// example, len 4 with a timeout on the third read returns two bytes. A negative len throws
        /// from the List constructor.
        /// </summary>
        public byte[] ReadBytes(int len)
        {
            var list = new List<byte>(len);
            try
            {
                for (int i = 0; i < len; i++)
                {
                    var r = _port.ReadN(1);
                    if (r.Length == 0)
                    {
                        continue;
                    }
                    list.Add(r[0]);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read bytes");
            }
            return list.ToArray();
        }

        /// <summary>
        /// Packaging happens before the null-port check, so the packet is packaged even when
        /// nothing is sent.
        /// </summary>
        private void InternalSendData(IPacket packet)
        {
            if (!packet.IsPackaged)
            {
                packet.Package();
            }
            
            if (_port == null) return;
            try
            {
                _port.Open();
                // Stored before the write so that InternalRead can judge the reply against the
                // command that prompted it.
                _lastCommand = packet;
                _port.Write(packet.GetBytes());
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is TimeoutException || ex is IOException)
            {
                Log.ErrorFormat("InternalSendData> Write failure on Port {0} :: {1}", PortName, ex.Message);
                // A timeout raises WriteTimeout, an IOException also closes the port before
                // raising IOException, and an InvalidOperationException is only logged.
                if (ex is TimeoutException)
                {
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.WriteTimeout));
                }
                else if (ex is IOException)
                {
                    Stop();
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.IOException));
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Write failure onm port {0} :: {1}", PortName, ex.Message);
            }
            finally
            {
                // Runs even after the IOException path has already called Stop; a second Stop does
                // nothing, because MsBasePort.Close checks IsOpen first.
                if (!DoNotClosePort)
                {
                    Stop();
                }
            }
        }

        private IPacket InternalSendDataGetResp(IPacket packet)
        {
            // Returns null, not an empty packet, when there is no port.
            if (_port == null) return null;
            if (!packet.IsPackaged)
            {
                packet.Package();
            }
            var returnPacket = PacketLanguage;
            try
            {
                _port.Open();
                _lastCommand = packet;
                _port.Write(packet.GetBytes());
                // InternalRead catches its own exceptions and closes the port itself unless
                // DoNotClosePort is set, so the catch below mostly sees failures from Open and
                // Write.
                returnPacket = InternalRead();
            }
            catch (Exception ex)
            {
                // On failure the caller gets an empty packet, or a packet holding only 0xFF when
                // the failure was a timeout.
                returnPacket.Clear();
                Log.ErrorFormat("InternalSendDataGetResp> Write failure on port {0} :: {1}", PortName, ex.Message);
                if (ex is TimeoutException)
                {
                    returnPacket.Add(new[] { (byte)0xFF });
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.ReadTimeout));
                }
                else if (ex is IOException)
                {
                    Stop();
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.IOException));
                }
            }
            finally
            {
                if (!DoNotClosePort)
                {
                    Stop();
                }
            }
            return returnPacket;
        }

        /// <summary>
        /// Reads one reply in steps: an optional bounded wait, one leading byte, then either an
        /// early return or a payload whose length the packet reports through
        /// GetExpectedPayloadSize; a validated reply is reduced by ExtractPayload.
        /// </summary>
        private IPacket InternalRead()
        {
            var returnPacket = PacketLanguage;
            if (_port == null) return null;
            try
            {
                _port.Open();
                // Wait for one item to show up in the serial read buffer!
                var remaining = ReadDelay.TotalMilliseconds;
                // The remaining value counts loop passes, one per SpinWait(10), not elapsed
                // milliseconds: a 5 ms ReadDelay allows at most five passes before the read goes
                // ahead anyway. A zero or negative ReadDelay skips the wait entirely.
                if (ReadDelay > TimeSpan.Zero)
                {
                    while (_port.BytesAvailable < 1)
                    {
                        Thread.SpinWait(10);
                        if (--remaining <= 0)
                        {
                            break;
                        }
                    }
                }
                // Read one byte from the serial buffer, in basic APF
                //  protocol this should ALWAYS be set to 0xAC;
                byte[] data = _port.ReadN(1);
                returnPacket.Add(data);
                // The first byte alone can end the read early, either as a single-byte response or
                // through the allowance tested against _lastCommand.
                if (returnPacket.IsSingleByteResponse())
                {
                    return returnPacket;
                }
                else if (returnPacket.IsThisViolatingBasicPacketingLogicButWellAllowItAnyways(_lastCommand))
                {
                    return returnPacket;
                }
                else
                {
                    // When no first byte arrived, the reply becomes the single byte 0xFF.
                    if (data == null || data.Length < 1)
                    {
                        returnPacket.Clear();
                        returnPacket.Add(new byte[] { 0xFF });
                        return returnPacket;
                    }
                    else if (returnPacket.GetExpectedPayloadSize() < 1)
                    {
                        // When the expected payload size is below one, the reply becomes the
                        // single byte 0xAC, whatever was read.
                        returnPacket.Clear();
                        returnPacket.Add(new byte[] { 0xAC });
                        return returnPacket;
                    }
                    // read the expected payload bytes from the device
                    data = _port.ReadN(returnPacket.GetExpectedPayloadSize());
                    returnPacket.Add(data);
                    // A reply that fails Validate is logged and replaced by a fresh empty packet,
                    // not by the bytes that were read.
                    if (!returnPacket.Validate())
                    {
                        Log.ErrorFormat("Invalid response: {0}\n", returnPacket);
                        return PacketLanguage;
                    }
                    returnPacket = returnPacket.ExtractPayload();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Read failure on port {0} :: {1}", PortName, ex.Message);
                returnPacket.Clear();
                // Uses the same mapping as the send paths: a timeout leaves 0xFF and raises
                // ReadTimeout, an IOException closes the port and raises IOException, and anything
                // else leaves an empty packet.
                if (ex is TimeoutException)
                {
                    returnPacket.Add(new[] { (byte)0xFF });
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.ReadTimeout));
                }
                else if (ex is IOException)
                {
                    Stop();
                    RaiseSerialError(new IOErrorEventArgs(PortName, IOErrorTypes.IOException));
                }
            }
            finally
            {
                // With DoNotClosePort false, the port is closed after every read, including the
                // early returns above, because finally runs on return.
                if (!DoNotClosePort)
                {
                    Stop();
                }
            }
            return returnPacket;
        }

        #region IDisposable Support

        /// <summary>
        /// Releases only the port; with a null port, nothing happens.
        /// </summary>
        private void Dispose(bool disposeNative)
        {
            if (_port == null) return;
            if (disposeNative)
            {
                _port.Dispose();
            }
        }
        /// <summary>
        /// One logger is shared by all instances of each closed generic type.
        /// </summary>
        private static readonly ILog Log = LogProvider.For<PTILegacyDevice<T>>();
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
