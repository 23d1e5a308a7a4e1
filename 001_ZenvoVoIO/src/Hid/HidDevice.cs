using System;

namespace ZenvoVo.IO.Hid
{
    /// <summary>
    /// The hid device class, will be used for interacting with a HID device.
    /// This class will be returned by the hid enumeration
    /// method and can be used in subsequent read, write, close methods to interact
    /// with the device.
    /// </summary>
    public class HidDevice
    {
        public IntPtr Handle { get; private set; }
        /// <summary>
        /// A zero handle means invalid; any other value counts as valid without further checks.
        /// </summary>
        public HidDevice(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// Gets a value indicating whether the handle is currently valid.
        /// </summary>
        /// <value><c>true</c> if this handle is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get { return Handle != IntPtr.Zero; }
            // Setting true keeps the current handle and setting false clears it to IntPtr.Zero, so
            // true cannot revive a cleared handle.
            protected set { Handle = value ? Handle : IntPtr.Zero; }
        }

        internal static HidDevice Invalid()
        {
            return new HidDevice(IntPtr.Zero);
        }
    }
}
