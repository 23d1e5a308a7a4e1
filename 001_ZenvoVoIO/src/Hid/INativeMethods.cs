using System.Collections.Generic;

namespace ZenvoVo.IO.Hid;

/// <summary>
/// Defines native methods executable on an hid device. These are used internally by the library
/// and should not be called directly.
/// </summary>
public interface INativeMethods
{
    /// <summary>
    /// Call Init before the other methods. Each HidDevice from OpenPath should be released with
    /// Close.
    /// </summary>
    int Init();
    string Error(HidDevice device);
    /// <summary>
    /// The vid and pid arguments choose which devices are listed.
    /// </summary>
    IEnumerable<HidDeviceInfo> Enumerate(ushort vid, ushort pid);
    HidDevice OpenPath(string devicePath);
    void Close(HidDevice device);
    /// <summary>
    /// Length is given as nuint to match the native size type, and timeout bounds how long the read
    /// waits.
    /// </summary>
    int Read(HidDevice device, byte[] data, nuint length, int timeout);
    int Write(HidDevice device, byte[] data, nuint length);
    int SetFeatureReport(HidDevice device, byte[] data, nuint length);
    int GetFeatureReport(HidDevice device, byte[] data, nuint length);
    string GetManufacturerString(HidDevice device);
    string GetProductString(HidDevice device);
    string GetSerialNumber(HidDevice device);
}
