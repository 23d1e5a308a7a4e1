using System;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.IO.Hid;

/// <summary>
/// Performs native library calls NOT managed calls in .NET/Mono
/// </summary>
public interface IPort<T> : IDisposable
    where T : IPacket
{
    /// <summary>
    /// ZenvoVo Packet language.
    /// </summary>
    T PacketLanguage { get; }

    /// <summary>
    /// Converts the given data into a packetLanguage implementation
    /// For example, Ascii returns Ascii packet, Binary returns a binary packet
    /// </summary>
    T Package(params byte[] data);

    /// <summary>
    /// Indicates if all connectivity is good
    /// </summary>
    bool IsOpen { get; }

    /// <summary>
    /// Connects to the hidapi library and opens the port
    /// </summary>
    bool Open();

    /// <summary>
    /// Closes the port
    /// </summary>
    void Close();

    /// <summary>
    /// Writes the given data. Caller should call <see cref="Package" /> to get data packaged first.
    /// </summary>
    bool Write(T data);

    /// <summary>
    /// Reads the incoming packet
    /// </summary>
    T Read(TimeSpan timeout);
}
