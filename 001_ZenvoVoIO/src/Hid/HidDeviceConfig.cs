/*
 * Holds the settings for one HID device: vendor and product IDs, input and output report IDs and
 * lengths, a native-method provider, and a map from report ID to size.
 */
using ZenvoVo.IO.Hid.Internal;
using System.Collections.Generic;

namespace ZenvoVo.IO.Hid
{
    public class HidDeviceConfig
    {
        public ushort VendorId { get; set; }
        public ushort ProductId { get; set; }

        public byte InReportId { get; set; }
        public byte OutReportId { get; set; }

        public int InReportLength { get; set; }
        public int OutReportLength { get; set; }

        public INativeMethods NativeHid { get; set; } = new NativeMethods();

        public Dictionary<byte, int> ReportIdSizesMap = new Dictionary<byte, int>();
    }
}
