/*
 * Holds one device's record as the native driver fills it: vendor and product ids, fixed-size
 * serial and name byte arrays, and the interface number, with trimmed string views over the two
 * arrays.
 */
using System.Runtime.InteropServices;
using ZenvoVo.Core;

namespace ZenvoVo.IO.Bulk
{
    public struct UsbBulkDevInfo
    {
        public ushort VendorId;
        public ushort ProductId;

        /// <summary>
        /// Marshalled inline as 256 bytes, sized from UsbBulkDevice.MaxNumDevices; the name array
        /// below is one shorter, at 255.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UsbBulkDevice.MaxNumDevices)]
        public byte[] acSN;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UsbBulkDevice.MaxNumDevices - 1)]
        public byte[] acDevName;

        public byte InterfaceNo;


        public string SerialNumber => acSN.GetPrintableString().Trim();

        public string DeviceName => acDevName.GetPrintableString().Trim();

        public override string ToString()
        {
            return $"{DeviceName} SN#{SerialNumber} vid=0x{VendorId:X4},pid=0x{ProductId:X4},intf={InterfaceNo}";
        }
    }
}
