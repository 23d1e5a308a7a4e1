using System;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.IO.SerialDevice;
/// <summary>
/// This is usually implemented by a child class of Device
/// It enables an hid, serial port, and uart ZenvoVo Device to use the UartDevice implementation saving
/// the need to define a new uart device for every transport
/// </summary>
/// <typeparam name="T"></typeparam>
public interface ISerialDevice<out T> : IDisposable
    where T : IPacket
{
    /// <summary>
    /// Which packet language are we dealing with
    /// </summary>
    T PacketLanguage { get; }

    /// <summary>
    /// Converts the given data into a packetLanguage implementation
    /// For example, Hdlc returns Hdlc packet, Binary returns a binary packet
    /// </summary>
    T Package(params byte[] data);

    /// <summary>
    /// Indicates if the port has data available
    /// </summary>
    bool HasReadDataAvailable { get; }

    /// <summary>
    /// Indicates how many bytes are there in the listen thread buffer
    /// </summary>
    int AvailableBytes { get; }

    /// <summary>
    /// Indicates if physical connectivity is good
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Returns the name of the port
    /// </summary>
    string PortName { get; }

    /// <summary>
    /// When reading from the port free-form, what is the time gap to expect
    /// </summary>
    TimeSpan ReadDelay { get; set; }

    /// <summary>
    /// Useful for testing apps where the port needs to remain open even after the app crashes.
    /// </summary>
    bool DoNotClosePort { get; set; }

    /// <summary>
    /// Starts the port, and returns status
    /// </summary>
    bool Start();

    /// <summary>
    /// Stops the port, and returns status
    /// </summary>
    bool Stop();

    /// <summary>
    /// Removes existing data from the port
    /// </summary>
    void Flush();

    /// <summary>
    /// Sends the provided command to the port, and waits for the specified time interval.
    /// </summary>
    IPacket SendCommand(IPacket packet);

    /// <summary>
    /// Writes the provided bytes onto the port
    /// </summary>
    void WriteBytes(params byte[] data);

    /// <summary>
    /// Sends the given command to the port. Use <see cref="Package(byte[])" /> to create a package.
    /// </summary>
    IPacket SendCommand(byte cmd);

    /// <summary>
    /// Sends the given command to the port. Use <see cref="Package(byte[])" /> to create a package and
    /// get the args correct.
    /// </summary>
    IPacket SendCommand(byte cmd, params byte[] args);

    /// <summary>
    /// This method writes the given packet to the port. Use <see cref="Package(byte[])" /> to create a T type packet
    /// </summary>
    void Write(IPacket packet);

    /// <summary>
    /// Creates a binary packet <see cref="Package(byte[])"/> and writes it onto the port
    /// </summary>
    void Write(byte cmd, params byte[] args);

    /// <summary>
    /// Attempts to read data from the port. Caller should use HasReadDataAvailable to see valid data was returned.
    /// </summary>
    IPacket ReadAvailable();

    /// <summary>
    /// Reads single byte from the port.
    /// </summary>
    byte? ReadByte();

    /// <summary>
    /// Allows you to read a specific number of bytes from the port.
    /// </summary>
    byte[] ReadBytes(int len);

    /// <summary>
    /// I/O failures are reported through this event, tagged with an IOErrorTypes value.
    /// </summary>
    event EventHandler<IOErrorEventArgs> OnSerialError;
}
