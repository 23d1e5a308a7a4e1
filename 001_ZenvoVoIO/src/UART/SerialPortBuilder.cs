/*
 * Collects serial port settings through chainable setters, each of which stores one value and
 * returns the same builder, then creates the port in Build. No setter checks its value: a bad
 * parity, stop-bits or handshake string fails only when Build constructs the port and
 * SerialLibrary converts it. PTILegacyDevice calls Build once in its constructor, and the created
 * port copies the values, so later setter calls affect only ports built afterwards.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace ZenvoVo.IO.UART
{
    /// <summary>
    /// Provides a fluent interface for configuration and building of serial ports.
    /// </summary>
    public class SerialPortBuilder
    {
        /// <summary>
        /// Name is the only property with a public setter; every other setting changes only through
        /// its Set method.
        /// </summary>
        public string Name { get; set; }
        public int BaudRate { get; private set; }
        public int Databits { get; private set; }
        public string Stopbits { get; private set; }
        public string Parity { get; private set; }
        public bool DtrEnable { get; private set; }
        public bool RtsEnable { get; private set; }
        public string Handshake { get; private set; }
        public int ReadBufferSize { get; private set; }
        public int WriteBufferSize { get; private set; }
        public TimeSpan WriteTimeout { get; private set; }
        public TimeSpan ReadTimeout { get; private set; }
        public TimeSpan ReadDelay { get; private set; }

        public SerialLibraries UartLibrary { get; private set; }
        public bool IsVirtualPort { get; private set; }

        /// <summary>
        /// With the constructor's other defaults, this gives 19200 baud, 8 data bits, one stop bit,
        /// no parity and no handshake.
        /// </summary>
        private const int DefaultBaudRate = 19200;
        private const int DefaultDatabits = 8;

        /// <summary>
        /// Besides the serial framing, the defaults turn DTR and RTS on and set 1000-byte buffers,
        /// one-second read and write timeouts, a 5 ms ReadDelay and the Microsoft library. The port
        /// name is stored as given, with no check for null or empty.
        /// </summary>
        public SerialPortBuilder(string portName)
        {
            Name = portName;
            BaudRate = DefaultBaudRate;
            Databits = DefaultDatabits;
            Stopbits = SerialLibrary.StopBits_One;
            Parity = SerialLibrary.Parity_None;
            Handshake = SerialLibrary.Handshake_None;
            DtrEnable = true;
            RtsEnable = true;
            ReadBufferSize = 1000;
            WriteBufferSize = 1000;
            WriteTimeout = TimeSpan.FromSeconds(1);
            ReadTimeout = TimeSpan.FromSeconds(1);
            // ReadDelay feeds both MsBasePort.BlockForData, which sleeps for it, and
            // PTILegacyDevice.InternalRead, which uses it to bound its wait for a first byte.
            ReadDelay = TimeSpan.FromMilliseconds(5);
            UartLibrary = SerialLibraries.Microsoft;
        }

        /// <summary>
        /// Default generic constructor, do not use, always supply a port name to the
        /// constructor.
        /// </summary>
        internal SerialPortBuilder() : this("") { }

        /// <summary>
        /// Internal counterpart to the public Name setter that returns the builder for chaining.
        /// </summary>
        internal SerialPortBuilder SetName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// Any int is stored; SerialPort rejects a non-positive baud rate when the port is built.
        /// </summary>
        public SerialPortBuilder SetBaudRate(int baud)
        {
            BaudRate = baud;
            return this;
        }

        public SerialPortBuilder SetDataBits(int dataBits)
        {
            Databits = dataBits;
            return this;
        }

        public SerialPortBuilder SetStopBits(string stopBits)
        {
            Stopbits = stopBits;
            return this;
        }

        public SerialPortBuilder SetParity(string parity)
        {
            Parity = parity;
            return this;
        }

        public SerialPortBuilder SetDtrEnabled(bool enabled)
        {
            DtrEnable = enabled;
            return this;
        }

        public SerialPortBuilder SetRtsEnabled(bool enabled)
        {
            RtsEnable = enabled;
            return this;
        }

        /// <summary>
        /// Expects one of the SerialLibrary handshake strings, for example "xonxoff".
        /// </summary>
        public SerialPortBuilder SetHandShake(string handshake)
        {
            Handshake = handshake;
            return this;
        }

        public SerialPortBuilder SetReadBufferSize(int size)
        {
            ReadBufferSize = size;
            return this;
        }

        public SerialPortBuilder SetWriteBufferSize(int size)
        {
            WriteBufferSize = size;
            return this;
        }

        /// <summary>
        /// Bounds each single-byte read in MsBasePort and the wait in BlockForData.
        /// </summary>
        public SerialPortBuilder SetReadTimeout(TimeSpan timeout)
        {
            ReadTimeout = timeout;
            return this;
        }

        public SerialPortBuilder SetWriteTimeout(TimeSpan timeout)
        {
            WriteTimeout = timeout;
            return this;
        }

        public SerialPortBuilder SetReadDelay(TimeSpan delay)
        {
            ReadDelay = delay;
            return this;
        }

        public SerialPortBuilder SetUartLibrary(SerialLibraries lib)
        {
            UartLibrary = lib;
            return this;
        }

        public SerialPortBuilder SetIsVirtualSerialPort(bool b)
        {
            IsVirtualPort = b;
            return this;
        }

        /// <summary>
        /// Builds the serial port wrapper specified type
        /// </summary>
        public ICommPort Build()
        {
            // Each call returns a new, still closed MsBasePort for the Microsoft library; any
            // other value throws ArgumentOutOfRangeException.
            switch (UartLibrary)
            {
                case SerialLibraries.Microsoft:
                    {
                        return new MsBasePort(this);
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }
        }

        /// <summary>
        /// Gives a string representation of this builder as the native serial port
        /// configuration.
        /// </summary>
        public override string ToString()
        {
            // Writes one tab-indented line per setting, each ending in a newline; TimeSpans use
            // their default format, so a one-second timeout prints as 00:00:01.
            var sb = new StringBuilder();
            sb.AppendFormat("\tPortName: {0}\n", Name);
            sb.AppendFormat("\tBaudRate: {0}\n", BaudRate);
            sb.AppendFormat("\tDataBits: {0}\n", Databits);
            sb.AppendFormat("\tStopBits: {0}\n", Stopbits);
            sb.AppendFormat("\tParity: {0}\n", Parity);
            sb.AppendFormat("\tDtrEnable: {0}\n", DtrEnable);
            sb.AppendFormat("\tRtsEnable: {0}\n", RtsEnable);
            sb.AppendFormat("\tHandshake: {0}\n", Handshake);
            sb.AppendFormat("\tReadBufferSize: {0}\n", ReadBufferSize);
            sb.AppendFormat("\tWriteBufferSize: {0}\n", WriteBufferSize);
            sb.AppendFormat("\tReadTimeout: {0}\n", ReadTimeout);
            sb.AppendFormat("\tWriteTimeout: {0}\n", WriteTimeout);
            sb.AppendFormat("\tReadDelay: {0}\n", ReadDelay);
            sb.AppendFormat("\tSerialLibrary: {0}\n", UartLibrary);
            return sb.ToString();
        }
    }
}
