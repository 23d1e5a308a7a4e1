/*
 * Wraps the native hidapi C library through P/Invoke behind INativeMethods, with each device call
 * forwarding to one hid_* function and the HidDevice's Handle. Enumerate walks hidapi's native
 * linked list of device-info structs, copies each entry into a managed HidDeviceInfo, then frees
 * the list. Native wchar_t strings are decoded at a width chosen by OS: two bytes (UTF-16) on
 * Windows, four bytes (UTF-32) elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenvoVo.IO.Hid.Internal;

/// <summary>
/// <see cref="INativeMethods"/> over the native hidapi library (hidapi.dll on Windows; on Linux
/// ZenvoVo.IO.dll.config maps it to libhidapi-hidraw.so.0).
/// </summary>
internal class NativeMethods : INativeMethods
{
    private const string Lib = "hidapi";
    /// <summary>
    /// This counts wchar_t characters, not bytes, so GetString's buffer is 256 × 4 = 1024 bytes off
    /// Windows.
    /// </summary>
    private const int MaxStringLength = 256;

    /// <summary>
    /// wchar_t is two bytes on Windows and four elsewhere.
    /// </summary>
    private static readonly int WcharSize = Environment.OSVersion.Platform == PlatformID.Win32NT ? 2 : 4;

    /// <summary>
    /// Sequential layout keeps this declaration order, which PtrToStructure relies on to match the
    /// native struct field by field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct NativeDeviceInfo
    {
        public IntPtr Path;
        public ushort VendorId;
        public ushort ProductId;
        public IntPtr SerialNumber;
        public ushort ReleaseNumber;
        public IntPtr ManufacturerString;
        public IntPtr ProductString;
        public ushort UsagePage;
        public ushort Usage;
        public int InterfaceNumber;
        /// <summary>
        /// A zero pointer here ends the list walked in Enumerate.
        /// </summary>
        public IntPtr Next;
    }

    [DllImport(Lib)] private static extern int hid_init();
    [DllImport(Lib)] private static extern IntPtr hid_enumerate(ushort vendorId, ushort productId);
    [DllImport(Lib)] private static extern void hid_free_enumeration(IntPtr devs);
    [DllImport(Lib)] private static extern IntPtr hid_open_path([MarshalAs(UnmanagedType.LPStr)] string path);
    [DllImport(Lib)] private static extern void hid_close(IntPtr device);
    [DllImport(Lib)] private static extern IntPtr hid_error(IntPtr device);
    /// <summary>
    /// The nuint lengths match native size_t; hid_read_timeout returns the bytes read, 0 on
    /// timeout, or -1 on error.
    /// </summary>
    [DllImport(Lib)] private static extern int hid_read_timeout(IntPtr device, byte[] data, nuint length, int milliseconds);
    [DllImport(Lib)] private static extern int hid_write(IntPtr device, byte[] data, nuint length);
    [DllImport(Lib)] private static extern int hid_send_feature_report(IntPtr device, byte[] data, nuint length);
    [DllImport(Lib)] private static extern int hid_get_feature_report(IntPtr device, byte[] data, nuint length);
    [DllImport(Lib)] private static extern int hid_get_manufacturer_string(IntPtr device, byte[] buffer, nuint maxlen);
    [DllImport(Lib)] private static extern int hid_get_product_string(IntPtr device, byte[] buffer, nuint maxlen);
    [DllImport(Lib)] private static extern int hid_get_serial_number_string(IntPtr device, byte[] buffer, nuint maxlen);

    public int Init() => hid_init();

    public string Error(HidDevice device) => ReadWideString(hid_error(device.Handle));

    public IEnumerable<HidDeviceInfo> Enumerate(ushort vid, ushort pid)
    {
        var devices = new List<HidDeviceInfo>();
        IntPtr first = hid_enumerate(vid, pid);
        for (IntPtr p = first; p != IntPtr.Zero;)
        {
            // The strings are decoded right away, because their memory belongs to the enumeration
            // that is freed after the loop.
            var info = (NativeDeviceInfo)Marshal.PtrToStructure(p, typeof(NativeDeviceInfo));
            devices.Add(new HidDeviceInfo
            {
                Path = Marshal.PtrToStringAnsi(info.Path),
                VendorId = info.VendorId,
                ProductId = info.ProductId,
                SerialNumber = ReadWideString(info.SerialNumber),
                ReleaseNumber = info.ReleaseNumber,
                ManufacturerString = ReadWideString(info.ManufacturerString),
                ProductString = ReadWideString(info.ProductString),
                UsagePage = info.UsagePage,
                Usage = info.Usage,
                InterfaceNumber = info.InterfaceNumber
            });
            p = info.Next;
        }
        // hid_enumerate gives a null pointer when nothing matches, so there is nothing to free and
        // an empty list is returned.
        if (first != IntPtr.Zero)
        {
            hid_free_enumeration(first);
        }
        return devices;
    }

    /// <summary>
    /// A failed open still yields a HidDevice, wrapping a null handle; Close checks IsValid before
    /// calling hid_close.
    /// </summary>
    public HidDevice OpenPath(string devicePath) => new HidDevice(hid_open_path(devicePath));

    public void Close(HidDevice device)
    {
        if (device.IsValid)
        {
            hid_close(device.Handle);
        }
    }

    public int Read(HidDevice device, byte[] data, nuint length, int timeout) => hid_read_timeout(device.Handle, data, length, timeout);

    public int Write(HidDevice device, byte[] data, nuint length) => hid_write(device.Handle, data, length);

    public int SetFeatureReport(HidDevice device, byte[] data, nuint length) => hid_send_feature_report(device.Handle, data, length);

    public int GetFeatureReport(HidDevice device, byte[] data, nuint length) => hid_get_feature_report(device.Handle, data, length);

    public string GetManufacturerString(HidDevice device) => GetString(device, hid_get_manufacturer_string);

    public string GetProductString(HidDevice device) => GetString(device, hid_get_product_string);

    public string GetSerialNumber(HidDevice device) => GetString(device, hid_get_serial_number_string);

    /// <summary>
    /// Calls a hidapi string getter; null when it fails.
    /// </summary>
    private static string GetString(HidDevice device, Func<IntPtr, byte[], nuint, int> getter)
    {
        var buffer = new byte[MaxStringLength * WcharSize];
        // The maximum length is passed in characters while the buffer is sized in bytes; a nonzero
        // return means the getter failed.
        if (getter(device.Handle, buffer, MaxStringLength) != 0)
        {
            return null;
        }
        // The whole zero-filled buffer is decoded and DecodeWide cuts at the first zero character,
        // dropping the unwritten tail.
        return DecodeWide(buffer, buffer.Length);
    }

    /// <summary>
    /// Reads a zero-terminated wchar_t string; null for a null pointer.
    /// </summary>
    private static string ReadWideString(IntPtr p)
    {
        if (p == IntPtr.Zero)
        {
            return null;
        }
        int length = 0;
        // This steps one wchar_t at a time until it reaches the terminator, so length ends as a
        // byte count without it; for example, "AB" on Windows is zero at offset 4, giving 4.
        while ((WcharSize == 2 ? Marshal.ReadInt16(p, length) : Marshal.ReadInt32(p, length)) != 0)
        {
            length += WcharSize;
        }
        var bytes = new byte[length];
        Marshal.Copy(p, bytes, 0, length);
        return DecodeWide(bytes, length);
    }

    /// <summary>
    /// Decodes wchar_t text up to the first zero character.
    /// </summary>
    private static string DecodeWide(byte[] bytes, int length)
    {
        var text = (WcharSize == 2 ? Encoding.Unicode : Encoding.UTF32).GetString(bytes, 0, length);
        // This cut matters for GetString's oversized buffer; bytes from ReadWideString already
        // stop before the terminator.
        int end = text.IndexOf('\0');
        return end < 0 ? text : text.Substring(0, end);
    }
}
