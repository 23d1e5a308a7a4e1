/*
 * Implements ICommPort over System.IO.Ports.SerialPort, copying every setting from a
 * SerialPortBuilder at construction and converting its string options through SerialLibrary.
 * Writes discard pending input and then send; reads take bytes one at a time. Both run under one
 * lock, so threads started by the async wrappers cannot interleave them on the port. Send chains a
 * write, a wait for the first byte, and a read of whatever is buffered at that moment.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.IO.UART
{
    [DebuggerDisplay("Port = {Name}, Open={IsOpen}")]
    internal sealed class MsBasePort : ICommPort, IDisposable
    {
        #region Private Members
        private readonly SerialPort _serialPort;
        private bool _disposedValue;
        private readonly object _syncObj = new object();

        private static readonly ILog Log = LogProvider.For<MsBasePort>();

        public MsBasePort(SerialPortBuilder builder)
        {
            // Builder values are copied here, so later changes to the builder do not reach this
            // port. An unknown parity, stop-bits or handshake string makes the SerialLibrary
            // conversion throw ArgumentException before the port exists. Timeouts are truncated to
            // whole milliseconds: 1.5 ms becomes 1, and Timeout.InfiniteTimeSpan becomes -1,
            // SerialPort's infinite timeout.
            _serialPort = new SerialPort
            {
                PortName = builder.Name, 
                BaudRate = builder.BaudRate, 
                Parity = SerialLibrary.MS_StringToParity(builder.Parity),
                DataBits = builder.Databits, 
                StopBits = SerialLibrary.MS_StringToStopBits(builder.Stopbits),
                Handshake = SerialLibrary.MS_StringToHandshake(builder.Handshake), 
                ReadTimeout = (int)builder.ReadTimeout.TotalMilliseconds, 
                WriteTimeout = (int)builder.WriteTimeout.TotalMilliseconds,
                WriteBufferSize = builder.WriteBufferSize,
                ReadBufferSize = builder.ReadBufferSize,
                DtrEnable = builder.DtrEnable,
                RtsEnable = builder.RtsEnable
            };
            ReadDelay = builder.ReadDelay;
        }
        #endregion


        #region ICommPort Implementation
        /// <summary>
        /// Opens only when closed and always returns true; open failures surface as exceptions from
        /// SerialPort.Open, never as false.
        /// </summary>
        public bool Open()
        {
            if (!IsOpen)
            {
                _serialPort.Open();
            }
            return true;
        }

        /// <summary>
        /// Closing an already closed port does nothing, so repeated Stop calls from PTILegacyDevice
        /// are harmless.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                _serialPort.Close();
            }
        }

        public void Write(byte[] data)
        {
            InternalWrite(data);
        }

        /// <summary>
        /// Writes, waits, then reads exactly the bytes buffered at that moment; bytes that arrive
        /// later stay for the next read.
        /// </summary>
        public byte[] Send(byte[] packet)
        {
            InternalWrite(packet);
            BlockForData();
            return ReadAvailable();
        }

        /// <summary>
        /// Runs the blocking Send on a task; the shared lock in InternalWrite and InternalRead
        /// keeps concurrent calls from interleaving on the port.
        /// </summary>
        public async Task<byte[]> SendAsync(byte[] packet)
        {
            return await Task.Factory.StartNew(() =>
            {
                return Send(packet);
            });
        }

        /// <summary>
        /// BytesAvailable is read twice, so if more bytes arrive between the two reads, the larger
        /// count is used.
        /// </summary>
        public byte[] ReadAvailable()
        {
            if (BytesAvailable <= 0)
            {
                return new byte[] { };
            }
            return ReadN(BytesAvailable);
        }

        public byte[] ReadN(int count)
        {
            return InternalRead(count);
        }

        public Task<byte[]> ReadAvailableAsync()
        {
            return Task.Factory.StartNew(() => { return ReadAvailable(); });
        }

        /// <summary>
        /// Drops unread input and unsent output; SerialPort throws if the port is not open.
        /// </summary>
        public void Flush()
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
        }

        public Task<byte[]> ReadNAsync(int count)
        {
            return Task.Factory.StartNew(() => { return ReadN(count); });
        }
        #endregion


        #region ICommPort Properties
        public bool IsOpen => _serialPort.IsOpen;
        public string Name => _serialPort.PortName;
        public int BaudRate => _serialPort.BaudRate;
        public int Databits => _serialPort.DataBits;
        public string Stopbits => _serialPort.StopBits.ToString();
        public string Parity => _serialPort.Parity.ToString();

        public TimeSpan ReadTimeout
        {
            get => TimeSpan.FromMilliseconds(_serialPort.ReadTimeout);
            set => _serialPort.ReadTimeout = (int)value.TotalMilliseconds;
        }

        /// <summary>
        /// Reports zero when the port is closed, instead of the exception BytesToRead throws on a
        /// closed port.
        /// </summary>
        public int BytesAvailable => _serialPort.IsOpen ? _serialPort.BytesToRead : 0;
        public TimeSpan ReadDelay { get; set; }
        #endregion


        #region Helper Methods
        /// <summary>
        /// Sleeps ReadDelay, then spins until a byte is buffered or ReadTimeout passes; an infinite
        /// (-1 ms) ReadTimeout never passes. It ends quietly on timeout, and the caller then sees
        /// zero bytes.
        /// </summary>
        private void BlockForData()
        {
            if (ReadDelay != TimeSpan.Zero)
            {
                Thread.Sleep(ReadDelay);
            }
            var readStart = DateTime.Now;
            while (BytesAvailable == 0)
            {
                Thread.SpinWait(1);
                if (DateTime.Now - readStart > ReadTimeout && ReadTimeout != Timeout.InfiniteTimeSpan)
                {
                    break;
                }
            }
        }
        #endregion


        #region Private Methods
        void InternalWrite(byte[] data)
        {
            // Safety
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Log it out.
            if (Log.IsTraceEnabled())
            {
                Log.TraceFormat("Sending packet: {0}", data.ByteArrayToHexString());
            }

            lock (_syncObj)
            {
                // Clearing the input first means a read after this write sees only bytes that
                // arrived afterwards, such as the reply in Send.
                _serialPort.DiscardInBuffer();
                _serialPort.Write(data, 0, data.Length);
            }
        }

        byte[] InternalRead(int count)
        {
            if(count <= 0){
                return new byte[] { };
            }
            var buffer = new byte[count];
            lock (_syncObj)
            {
                int i = 0;
                // Each ReadByte blocks for up to ReadTimeout and throws TimeoutException when no
                // byte comes; PTILegacyDevice maps that exception to ReadTimeout. If the port
                // closes midway, the loop stops and the unread slots stay zero, so the array still
                // holds count bytes.
                while (i < count && _serialPort.IsOpen)
                {
                    buffer[i++] = (byte)_serialPort.ReadByte();
                }
            }

            if (buffer.Length == 0)
            {
                Log.Error("No Response");
                return new byte[] { 0xFF };
            }

            if (Log.IsTraceEnabled())
            {
                Log.TraceFormat("Read packet: {0}", buffer.ByteArrayToHexString());
            }

            return buffer;
        }
        #endregion


        #region IDisposable Support
        /// <summary>
        /// Only an explicit Dispose closes the port, because the finalizer passes false and returns
        /// at once. _disposedValue makes repeat calls do nothing, and a close error is only traced.
        /// </summary>
        void Dispose(bool disposeManaged)
        {
            if (_disposedValue || !disposeManaged) return;

            try
            {
                _serialPort.Close();
            }
            catch(Exception ex)
            {
                Log.TraceFormat("Error disposing of port {0}: {1}", Name, ex.Message);
            }

            _disposedValue = true;

            Log.TraceFormat("Disposed of port: {0}", Name);
        }

        ~MsBasePort() { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
