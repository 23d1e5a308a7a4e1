using ZenvoVo.Core;
using System;
using System.Threading.Tasks;

namespace ZenvoVo.IO.UART;

/// <summary>
/// Defines all methods that must be implemented by a port wrapper. 
/// It exists as an abstraction that minimizes dependency thru creation of wrappers
/// for every UART which is a common point of failure. 
/// The wrapper-abstraction architecture reducde dependency and increases reliability
/// hence we see this interface.
/// Serial ports are not guaranteed to be readable.
/// So in many cases you should use a combination of Read and Write.
/// Generally methods do not throw Exceptions in error cases. Instead they return non-zero
/// values indicating the error.
/// </summary>
public interface ICommPort : IDisposable
{
    /// <summary>
    /// Gets a value indicating whether this object is open.
    /// </summary>
    bool IsOpen { get; }

    /// <summary>
    /// Gets the name of the device.
    /// This is not the friendlyname from user
    /// Rather the OS specific name of the device such as 
    /// COM5, /dev/ttyUSB0, etc.
    /// So you can use whatever the OS says is the name
    /// of the port for opening.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Tell me you wanted to wait for data this long. I will try to exceed that time
    /// but you cannot have a guarantee within the OS. Depending on your OS the actual
    /// times might be either longer or shorter.
    /// </summary>
    /// <value>The read timeout.</value>
    TimeSpan ReadTimeout { get; set; }

    /// <summary>
    /// Tell me how long to wait after reading one byte. So if you want to
    /// read a bunch of bytes, I would be telling about the time duration between
    /// read of one byte versus the next. This provides a delay after every read
    /// that may give you a little bit of breathing room before data might become
    /// available. Simple serial ports and UART implementations are not very
    /// reliable even on servers. So ome protection is needed.
    /// </summary>
    /// <value>The read delay.</value>
    TimeSpan ReadDelay { get; set; }

    /// <summary>
    /// Tells how many bytes were already available in the read
    /// buffer. This is a simple method call, that collects int and returns it.
    /// </summary>
    /// <value>The bytes available.</value>
    int BytesAvailable { get; }

    /// <summary>
    /// Gets the baud rate of the serial port
    /// </summary>
    /// <value>The baud rate.</value>
    int BaudRate { get; }

    /// <summary>
    /// Gets the databits of the port.
    /// </summary>
    /// <value>The databits.</value>
    int Databits { get; }

    /// <summary>
    /// Gets the stopbits as text string values.
    /// </summary>
    /// <value>returns stopbits as 1, 1.5 or 2</value>
    string Stopbits { get; }

    /// <summary>
    /// Parity as text, like Stopbits.
    /// </summary>
    string Parity { get; }
    /// <summary>
    /// Opens this serial device.
    /// It doue reset the internal state of the object if it was already opened.
    /// It also allows a little bit of settling time after opening the port.
    /// </summary>
    bool Open();

    /// <summary>
    /// Closes the port. The port must have been open before a close
    /// is attempted.
    /// </summary>
    void Close();

    /// <summary>
    /// Writes the packet onto the port. This is not synchronized
    /// so better make sure nothing else is using the port
    /// when you are using this method directly.
    /// </summary>
    /// <param name="packet">Packet must be a byte array. Its internals
    /// are unknown to the port and merely trasmitted as such
    /// to the host.</param>
    byte[] Send(byte[] packet);

    /// <summary>
    /// Sends the specified packet asynchronously.
    /// </summary>
    Task<byte[]> SendAsync(byte[] packet);

    /// <summary>
    /// Writes one packet as a byte array onto the port.
    /// </summary>
    /// <param name="packet">Packet.</param>
    void Write(byte[] packet);

    /// <summary>
    /// Reads the specified count of bytes.
    /// </summary>
    byte[] ReadN(int count);

    /// <summary>
    /// Implementing this function in an asynchronous manner. This
    /// uses tasks to read N bytes.
    /// </summary>
    Task<byte[]> ReadNAsync(int count);

    /// <summary>
    /// Reads available data from the port.
    /// Since the host is async in nature, it will receive data
    /// when the port is done reading. So the port object in which we read is asynchronous
    /// hence we don't know precisely just when the data will be available.
    /// This function therefore allows you to grab the data later.
    /// </summary>
    byte[] ReadAvailable();

    /// <summary>
    /// Implementing this function in an asynchronous manner. This
    /// uses tasks to read the available bytes.
    /// </summary>
    Task<byte[]> ReadAvailableAsync();

    /// <summary>
    /// Tells the underlying device to flush its buffers.
    /// </summary>
    void Flush();
}
