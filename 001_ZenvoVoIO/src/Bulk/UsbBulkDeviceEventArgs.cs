/*
 * Carries one driver device notification to subscribers: the device index it concerns and the
 * event kind, such as Added or Removed.
 */
using System;

namespace ZenvoVo.IO.Bulk
{
    public class UsbBulkDeviceEventArgs : EventArgs
    {
        public UsbBulkDeviceEventArgs(int deviceIndex, UsbBulkDeviceEvent eventOccurred)
        {
            DeviceIndex = deviceIndex;
            EventOccurred = eventOccurred;
        }

        public int DeviceIndex { get; }

        public UsbBulkDeviceEvent EventOccurred { get; }
    }
}
