namespace ZenvoVo.IO.Hid
{
    /// <summary>
    /// The Hid info struct, will be returned by the Hid enumeration
    /// after the devices are found, this struct will hold information
    /// about the device, this struct should not be created or edited
    /// outside of library use.
    /// </summary>
    public struct HidDeviceInfo
    {
        /// A null-terminated string containing the device path.
        /// This path can be used in the HidLibrary::OpenHidDevice() function 
        /// to open a handle to the hid device.
        public string Path;

        /// The device VID.
        public ushort VendorId;

        /// The device PID.
        public ushort ProductId;

        /// The device serial number.
        public string SerialNumber;

        /// The device release number in binary coded decimal.
        public ushort ReleaseNumber;

        /// The manufacturer string.
        public string ManufacturerString;

        /// The product string.
        public string ProductString;

        /// The usage page for this device.
        public ushort UsagePage;

        /// The usage id for this device.
        public ushort Usage;

        /// The underlying inteface number of the device, -1 if not used.
        public int InterfaceNumber;

        /// <summary>
        /// Being a struct, this is copied on assignment, so edits to a copy never reach the
        /// enumerated original. Ids print as four uppercase hex digits: 0x12 and 0xAB give
        /// 0012:00AB. Null strings print as empty fields.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:X4}:{1:X4}|{2}|{3}|{4}", VendorId, ProductId, ManufacturerString, ProductString, Path);
        }
    }
}
