using System;
using System.Runtime.InteropServices;

namespace ZenvoVo.IO.Bulk;

/// <summary>
/// The UsbBulkMode to be used with endpoint 
/// </summary>
/// <seealso cref="IUsbBulkDevice.ReadMode">Used to configure IUsbBulkDevice.ReadMode defaults</seealso>
/// <seealso cref="IUsbBulkDevice.WriteMode">Used to configure IUsbBulkDevice.WriteMode defaults</seealso>
[Flags]
public enum UsbBulkMode
{
    /// <summary>
    /// Zero means no short transfers are allowed, and the flags below combine with bitwise OR.
    /// </summary>
    UsbbulkModeBitDefault = 0,
    /// <summary>
    /// Lets a read finish with fewer bytes than were requested.
    /// </summary>
    UsbbulkModeBitAllowShortRead = 1,
    /// <summary>
    /// Lets a write finish with fewer bytes than were requested.
    /// </summary>
    UsbbulkModeBitAllowShortWrite = 2
}

/// <summary>
/// The UsbBulkSetupRequest struct used with SendSetupReq 
/// </summary>
/// <seealso cref="IUsbBulkDevice.SendSetupReq(ref UsbBulkSetupRequest,IntPtr,ref uint,uint)">Used to pass the <see cref="UsbBulkSetupRequest"/> into a SendSetupReq method</seealso>
/// <seealso cref="IUsbBulkDevice.SendSetupReq(ref UsbBulkSetupRequest,byte[],ref uint,uint)">Used to pass the <see cref="UsbBulkSetupRequest"/> into a SendSetupReq method</seealso>
[StructLayout(LayoutKind.Sequential, Size = 8, Pack = 1)]
public struct UsbBulkSetupRequest
{
    /// <summary>
    /// The layout is sequential, packed to 1 and sized to 8 bytes, so the five fields must keep
    /// this order and these widths: 1 + 1 + 2 + 2 + 2 = 8 bytes.
    /// </summary>
    public byte bRequestType;
    public byte bRequest;
    public ushort wValue;
    public ushort wIndex;
    /// <summary>
    /// Gives the number of bytes in the data stage, so the buffer passed to SendSetupReq must hold
    /// at least this many bytes.
    /// </summary>
    public ushort wLength;
}

/// <summary>
/// Specifies the type of UsbBulkDevice event
/// </summary>
/// <see cref="DevicesController"/>
public enum UsbBulkDeviceEvent
{
    /// <summary>
    /// Raised when the framework detects a device, and Removed when one goes away.
    /// </summary>
    Added,
    Removed
}

/// <summary>
/// A USB bulk device with IN, OUT and control pipes. Read, Write and their timed forms return the
/// byte count, or -1 on error, and do not throw. The reset and flush methods return 0 on success
/// and -1 on error. SerialNumber is valid only after Open, so callers should open the device before
/// reading it. ReadTimeout and WriteTimeout in milliseconds cover a whole synchronous transfer and
/// do not apply to asynchronous calls. The int form of SendSetupReq takes wValue, wIndex and
/// wLength as int, although the struct fields are ushort, so values must fit in 0 to 65535. In the
/// SendSetupReq forms, bufferSize goes in as the buffer size and comes back as the size of the data
/// transferred. ReadMode and WriteMode are UsbBulkMode flags, so short reads and short writes can
/// be turned on separately. DeviceEnumeratedAtTickCount tells apart two devices that have the same
/// vendor, product and serial number.
/// </summary>
public interface IUsbBulkDevice : IDisposable
{
    /// <summary>
    /// Returns USB Devices serial number
    /// </summary>
    /// <remarks>Only valid after device has been opened</remarks>
    string SerialNumber { get; }

    /// <summary>
    /// Gets the max read transfer size in bytes for the device
    /// </summary>
    /// <remarks>The max transfer size will vary depending on the system this device is run on</remarks>
    int ReadMaxTransferSize { get; }

    /// <summary>
    /// Gets the max write transfer size in bytes for the device
    /// </summary>
    /// <remarks>The max transfer size will vary depending on the system this device is run on</remarks>
    int WriteMaxTransferSize { get; }

    /// <summary>
    /// Gets or sets the size of the read transfer size in bytes for the device
    /// </summary>
    /// <remarks>Increasing this can improve throughput of large reads where timing is not critical</remarks>
    int ReadMaxTransferSizeDown { get; set; }

    /// <summary>
    /// Gets or sets the set size of the read transfer size in bytes for the device
    /// </summary>
    /// <remarks>Increasing this can improve throughput of large writes where timing is not critical</remarks>
    int WriteMaxTransferSizeDown { get; set; }

    /// <summary>
    /// Gets or sets the synchronous read timeout in milliseconds
    /// </summary>
    /// <remarks>This timeout does no apply for asynchronous reads. Applies to the whole transfer specified for requested read length if using Read() method</remarks>
    int ReadTimeout { get; set; }

    /// <summary>
    /// Gets or sets the synchronous write timeout in milliseconds
    /// </summary>
    /// <remarks>This timeout does no apply for asynchronous writes. Applies to the whole transfer specified for requested write length if using Write() method</remarks>
    int WriteTimeout { get; set; }

    /// <summary>
    /// Gets the time (TickCount) this device was detected by the framework, so an app can differentiate between two devices with the same manufacturer, product, and serial number.In other words, if two devices have the same manufacturer, product, and serial number, but DeviceEnumeratedAtTickCount is different, then you plugged in or otherwise connected, two different devices.
    /// </summary>
    long DeviceEnumeratedAtTickCount { get; }

    /// <summary>
    /// Gets the vendor name
    /// </summary>
    /// <remarks>User defined name as set in the USB device driver</remarks>
    string VendorName { get; }

    /// <summary>
    /// Gets the product name
    /// </summary>
    /// <remarks>User defined name as set in the USB device driver</remarks>
    string ProductName { get; }

    /// <summary>
    /// Gets if the device has been opened based on In/Out/Control handles
    /// </summary>
    bool IsOpen { get; }

    /// <summary>
    /// Gets the DeviceId of the device
    /// </summary>
    int DeviceId { get; }

    /// <summary>
    /// Gets or sets the Default UsbBulkMode for reading from the device
    /// </summary>
    /// <seealso cref="UsbBulkMode"/>
    UsbBulkMode ReadMode { get; set; }

    /// <summary>
    /// Gets or sets the Default UsbBulkMode for writing to the device
    /// </summary>
    /// <seealso cref="UsbBulkMode"/>
    UsbBulkMode WriteMode { get; set; }

    /// <summary>
    /// Gets the product id of the device from its device descriptor
    /// </summary>
    int ProductId { get; }

    /// <summary>
    /// Gets the vendor id of the device from its device descriptor
    /// </summary>
    int VendorId { get; }

    /// <summary>
    /// Gets the Interface number for the In/Out pipes and if greater than 0 creates alternative names for pipes and the device driver instance
    /// </summary>
    byte InterfaceNo { get; }

    /// <summary>
    /// Gets the device name derived from PID and VID and interface number
    /// </summary>
    string DeviceName { get; }

    /// <summary>
    /// Resets the USB input endpoint discarding any buffered data (Windows>= 10)
    /// </summary>
    /// <returns>0 on success! -1 on error</returns>
    int ResetINPipe();

    /// <summary>
    /// Resets the USB output endpoint discarding any buffered data 
    /// </summary>
    /// <returns>0 on success! -1 on error</returns>
    int ResetOUTPipe();

    /// <summary>
    /// Resets the device discarding any pending requests and purging all the buffers
    /// </summary>
    /// <returns>0 on success! -1 on error</returns>
    int ResetDevice();

    /// <summary>
    /// Flushes all USB and Rx buffers
    /// </summary>
    /// <returns>0 on success! -1 on error</returns>
    /// <remarks>This method was previously called ResetRX()</remarks>
    /// <seealso cref="UsbBulkMode.UsbbulkModeBitDefault"/>
    /// <seealso cref="UsbBulkMode.UsbbulkModeBitAllowShortRead"/>
    int FlushRx();

    /// <summary>
    /// Cancels any pending and current asynchronous calls 
    /// </summary>
    void CancelRead();

    /// <inheritdoc cref="Open()"/>
    /// <param name="id"> The id of the device to be opened <see cref="DeviceId"/></param>
    void Open(int id);


    /// <summary>
    /// Opens the device for read and writing to
    /// </summary>
    void Open();

    /// <summary>
    /// Closes the device
    /// </summary>
    void Close();


    /// <summary>
    /// Sychronously reads requested number of bytes
    /// </summary>
    /// <param name="data">The buffer to read into from the OUT endpoint on the device</param>
    /// <param name="bytesToRead">The number of bytes to read from the OUT endpoint (requested)</param>
    /// <returns>Returns how many bytes were actually read or -1 on a read error</returns>
    int Read(byte[] data, int bytesToRead);

    /// <summary>
    /// Sychronously reads data
    /// </summary>
    /// <param name="data">The buffer to read into from the OUT endpoint on the device</param>
    /// <returns>Returns how many bytes were actually read or -1 on a read error</returns>
    int Read(byte[] data);

    /// <summary>
    /// Sychronously reads with a timeout
    /// </summary>
    /// <param name="data">The buffer to read into from the OUT endpoint on the device</param>
    /// <param name="read">The number of bytes to read from the OUT endpoint</param>
    /// <param name="timeOut">The timeout to apply</param>
    /// <returns>Returns how many bytes were actually read or -1 on a read error</returns>
    int ReadTimed(byte[] data, int read, TimeSpan timeOut);


    /// <summary>
    /// Sychronously writes data
    /// </summary>
    /// <param name="data">The buffer to be written onto the IN endpoint</param>
    /// <returns>Returns how many bytes were actually written or -1 on a write error</returns>
    int Write([In] byte[] data);


    /// <summary>
    /// Sychronously writes requested number of bytes
    /// </summary>
    /// <param name="data">The buffer to be written onto the IN endpoint</param>
    /// <param name="bytesToWrite">The number of bytes to write to the IN endpoint (requested)</param>
    /// <returns>Returns how many bytes were actually written or -1 on a write error</returns>
    int Write([In] byte[] data, int bytesToWrite);


    /// <summary>
    /// Sychronously writes with a timeout
    /// </summary>
    /// <param name="data">The buffer to be written onto the IN endpoint</param>
    /// <param name="bytesToWrite">The number of bytes to write to the IN endpoint (requested)</param>
    /// <param name="timeout">The timeout to apply</param>
    /// <returns>Returns how many bytes were actually written or -1 on a write error</returns>
    int WriteTimed([In] byte[] data, int bytesToWrite, TimeSpan timeout);

    /// <summary>
    /// Sends a control message to device EP0
    /// </summary>
    /// <param name="setupRequest">The bRequestType, bRequest, wValue, wIndex fields from UsbBulkSetupRequest struct</param>
    /// <param name="buffer">Pointer to data buffer of size wLength </param>
    /// <param name="bufferSize">Size of the data buffer, returns the size of requested data if control transfer was successful</param>
    /// <param name="timeOut">Timeout in milliseconds</param>
    int SendSetupReq(ref UsbBulkSetupRequest setupRequest, IntPtr buffer, ref uint bufferSize, uint timeOut);


    /// <summary>
    /// Sends a control message to device EP0
    /// </summary>
    /// <param name="setupRequest">The bRequestType, bRequest, wValue, wIndex fields from UsbBulkSetupRequest struct</param>
    /// <param name="buffer">Data buffer of size wLength for all IN and OUT requests</param>
    /// <param name="bufferSize">Size of the data buffer, returns the size of requested data if control transfer was successful</param>
    /// <param name="timeOut">Timeout in milliseconds</param>
    int SendSetupReq(ref UsbBulkSetupRequest setupRequest, byte[] buffer, ref uint bufferSize, uint timeOut);


    /// <inheritdoc cref="SendSetupReq(ref UsbBulkSetupRequest,byte[],ref uint,uint)"/> 
    /// <param name="bRequestType">bmRequestType member of UsbBulkSetupRequest struct</param>
    /// <param name="bRequest">bRequest member of UsbBulkSetupRequest struct</param>
    /// <param name="wValue">wValue member of UsbBulkSetupRequest struct</param>
    /// <param name="wIndex">wIndex member of UsbBulkSetupRequest struct</param>
    /// <param name="wLength">wLength member of UsbBulkSetupRequest struct</param>
    int SendSetupReq(
        byte bRequestType,
        byte bRequest,
        int wValue,
        int wIndex,
        int wLength,
        byte[] buffer,
        ref int bufferSize,
        int timeOut);

    /// <summary>
    /// Raised by the DeviceController (Not available on all platforms)
    /// </summary>
    /// <see cref="DevicesController"/>
    event EventHandler OnRemove;
}
