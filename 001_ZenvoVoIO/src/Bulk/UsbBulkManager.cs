/*
 * Keeps process-wide state for USB bulk devices and turns driver notifications into events. The
 * first read of Instance builds that state and registers a static callback with the driver. The
 * static helpers and open counts rely on that state, so Instance has to be read before they are
 * used. Each Added or Removed notification updates the presence flags and DeviceCount and raises
 * OnDeviceNotification. A removal also calls the OnRemove handlers of every UsbBulkDevice
 * registered for that index. UsbBulkDevice uses the open-count helpers and the instance list to
 * share per-id state across its objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using ZenvoVo.Core;
using ZenvoVo.IO.Bulk.Internal;

namespace ZenvoVo.IO.Bulk
{
    public class UsbBulkManager
    {
        /// <summary>
        /// Holds OnRemove handlers keyed by the UsbBulkDevice object, so each device's
        /// subscriptions combine into one delegate under its own key.
        /// </summary>
        private static readonly EventHandlerList Events = new EventHandlerList();
        /// <summary>
        /// Serializes singleton creation, DeviceCount updates and access to the instance list.
        /// </summary>
        private static readonly object GlobalLockObject = new object();

        /// <summary>
        /// Kept in a static field so the delegate handed to the driver stays reachable and cannot
        /// be collected while native code can still call it.
        /// </summary>
        private static readonly NativeMethods.UsbBulkNotificationFunc Notifier = _OnDevNotification;

        /// <summary>
        /// Vendor and product pair stored in the allowed-device list; its two fields are what
        /// default struct equality compares.
        /// </summary>
        private struct UsbId
        {
            // ReSharper disable once NotAccessedField.Local
            private ushort _vendorId;
            // ReSharper disable once NotAccessedField.Local
            private ushort _productId;

            public UsbId(ushort vendorId, ushort productId)
            {
                _vendorId = vendorId;
                _productId = productId;
            }
        }

        /// <summary>
        /// Links a device id to one UsbBulkDevice object that subscribed to OnRemove.
        /// </summary>
        private struct DeviceInstance
        {
            public readonly int DeviceIndex;
            public readonly UsbBulkDevice DevInstance;

            public DeviceInstance(int deviceIndex, UsbBulkDevice devInstance)
            {
                DeviceIndex = deviceIndex;
                DevInstance = devInstance;
            }
        }

        /// <summary>
        /// Shared state for ids 0 to 255: presence flags and open counts indexed by id, plus the
        /// allowed list and the registered objects.
        /// </summary>
        private struct UsbBulkDeviceInstance
        {
            public bool[] DeviceIdPresent;
            public int[] OpenCnt;
            public List<UsbId> AllowedDeviceList;
            public List<DeviceInstance> ObjInstances;
        }

        /// <summary>
        /// Its fields stay null until Initialize runs from the first Instance read.
        /// </summary>
        private static UsbBulkDeviceInstance s_globalInst;


        #region Singleton

        private static UsbBulkManager s_instance;


        //Singleton Instance
        public static UsbBulkManager Instance
        {
            // Every read takes the lock, so two threads racing on first use create and initialize
            // only one manager.
            get
            {
                lock (GlobalLockObject)
                {
                    if (s_instance != null)
                    {
                        return s_instance;
                    }

                    s_instance = new UsbBulkManager();
                    s_instance.Initialize();

                    return s_instance;
                }
            }
        }

        #endregion Singleton


        //Events Delegates

        // ReSharper disable once EventNeverSubscribedTo.Global
        public static event EventHandler<UsbBulkDeviceEventArgs> OnDeviceNotification;

        /// <summary>
        /// deviceIndex indexes the 256-entry presence array. An Added followed by a Removed leaves
        /// DeviceCount where it began, and a Removed while DeviceCount is already 0 leaves it at 0.
        /// </summary>
        private static void _OnDevNotification(IntPtr context, uint deviceIndex, UsbBulkDeviceEvent eventOccurred)
        {
            // Use the lock to update the deviceCount for the system
            switch (eventOccurred)
            {
                case UsbBulkDeviceEvent.Added:
                    lock (GlobalLockObject)
                    {
                        DeviceCount++;
                    }

                    s_globalInst.DeviceIdPresent[deviceIndex] = true;
                   
                    break;

                case UsbBulkDeviceEvent.Removed:
                    s_globalInst.DeviceIdPresent[deviceIndex] = false;

                    lock (GlobalLockObject)
                    {
                        if (DeviceCount > 0)
                        {
                            DeviceCount --;

                        }
                    }
                    break;
            }
            //Send notification to listening methods
            var args = new UsbBulkDeviceEventArgs((int)deviceIndex, eventOccurred);
            // The sender is null because the event is static; it fires for every notification
            // kind, before any OnRemove handler.
            OnDeviceNotification?.Invoke(null, args);


            if(eventOccurred != UsbBulkDeviceEvent.Removed)
                return;
            // Handle device removed event for DeviceInstance (devices Managed by UsbBulkManager)
            // The list is changed by callers on other threads, so it is read under the global lock.
            List<DeviceInstance> instances;
            lock (GlobalLockObject)
            {
                instances = s_globalInst.ObjInstances.FindAll(d => d.DeviceIndex == deviceIndex);
            }

            // Handlers run after the lock is released, on the copied list. A device that
            // subscribed twice has two entries, so its combined delegate, which holds both
            // handlers, is invoked once per entry.
            foreach (var instance in instances)
            {
                var handler = (EventHandler)Events[instance.DevInstance];
                handler?.Invoke(instance.DevInstance, new EventArgs());

            }
        }

        private NativeMethods.UsbBulkNotificationFunc _GetCallBack()
        {
            return Notifier;
        }

        /// <summary>
        /// Called from OnRemove's remove accessor and from Dispose; if no entry matches, the list
        /// is left unchanged.
        /// </summary>
        public static void RemoveInstance(int deviceId, UsbBulkDevice usbBulkDevice)
        {
            // DeviceInstance uses default struct equality, so Remove deletes the first entry with
            // the same index and instance.
            lock (GlobalLockObject)
            {
                s_globalInst.ObjInstances.Remove(new DeviceInstance(deviceId, usbBulkDevice));
            }
        }

        /// <summary>
        /// Called on each OnRemove subscription, so a device gets one entry per handler added. The
        /// id recorded is DeviceId at that moment, so reopening with another id leaves the entry
        /// under the old index.
        /// </summary>
        public static void AddDevice(int deviceId, UsbBulkDevice usbBulkDevice )
        {
            lock (GlobalLockObject)
            {
                s_globalInst.ObjInstances.Add(new DeviceInstance(deviceId, usbBulkDevice));
            }
        }

        /// <summary>
        /// EventHandlerList combines value with any handlers already stored under this device's
        /// key.
        /// </summary>
        public static void AddEventHandler(UsbBulkDevice usbBulkDevice, EventHandler value)
        {
            Events.AddHandler(usbBulkDevice, value);
        }

        public static void RemoveEventHandler(UsbBulkDevice usbBulkDevice, EventHandler value)
        {

            Events.RemoveHandler(usbBulkDevice, value);
        }

        /// <summary>
        /// The number of devices that are current active and allocated.
        /// Once a device is enumerated and the driver binds it, the
        /// DeviceCount will be incremented and decremented on removal.
        /// </summary>
        public static int DeviceCount { get; private set; }

        /// <summary>
        /// Both versions are fetched from the driver on every read.
        /// </summary>
        public int DriverVersion => NativeMethods.GetOsDriverVersion();

        public int DllVersion => NativeMethods.GetUsbBulkVersion();

        /// <summary>
        /// Set once in Initialize; it is null when the driver call returns 0.
        /// </summary>
        public string DriverCompileDate { get; private set; }

        /// <summary>
        /// Counts are shared by every UsbBulkDevice with the same id: its Open increments the count
        /// and its Close decrements it through these two helpers.
        /// </summary>
        internal static int GetOpenCount(int index) => s_globalInst.OpenCnt[index];

        internal static void SetOpenCount(int index, int count) => s_globalInst.OpenCnt[index] = count;

        private void Initialize()
        {
            const int maxSize = 256;
            var driverDate = new StringBuilder(maxSize);
            
            // Both arrays have MaxNumDevices entries, which is 256, covering ids 0 to 255.
            s_globalInst = new UsbBulkDeviceInstance
            {
                DeviceIdPresent = new bool[UsbBulkDevice.MaxNumDevices],
                OpenCnt = new int[UsbBulkDevice.MaxNumDevices],
                AllowedDeviceList = new List<UsbId>(),
                ObjInstances = new List<DeviceInstance>()
            };

            //set to 0
            DeviceCount = 0;
            for (int i = 0; i < s_globalInst.OpenCnt.Length; i++)
            {
                s_globalInst.OpenCnt[i] = 0;
                s_globalInst.DeviceIdPresent[i] = false;
            }

            // Registers the static callback with a zero context pointer; from here on, driver
            // notifications update the presence flags and DeviceCount.
            NativeMethods.Init(_GetCallBack(), IntPtr.Zero);

            DriverCompileDate = NativeMethods.GetDriverCompileDate(driverDate, (uint)driverDate.Capacity) == 0 ? null : driverDate.ToString();
        }
        /// <summary>
        /// Opens a temporary handle on id only to read the serial number into a 255-character
        /// buffer, then returns the buffer's text.
        /// </summary>
        public string GetSerialNo(int id)

        {
            const int maxSize = 255;
            var serialNumber = new StringBuilder(maxSize);
            var device = NativeMethods.Open((uint)id);

            NativeMethods.GetSN(device, serialNumber, (uint)serialNumber.Capacity);
            // The handle is closed whether or not a serial number came back; 0 means none was
            // opened.
            if (device != 0)
            {
                NativeMethods.Close(device);
            }

            return serialNumber.ToString();
        }


        /// <summary>
        /// Reflects the last notification for id; an id outside 0 to 255 throws
        /// IndexOutOfRangeException from the array.
        /// </summary>
        public bool IsDeviceIdPresent(int id)
        {
            return s_globalInst.DeviceIdPresent[id];
        }

        /// <summary>
        /// Records the pair locally and passes it to the driver; adding the same pair twice stores
        /// two list entries, and a later removal drops only one of them.
        /// </summary>
        public void AddAllowedDeviceItem(int vendorId, int productId)
        {
            s_globalInst.AllowedDeviceList.Add(new UsbId((ushort)vendorId, (ushort)productId));
            NativeMethods.AddAllowedDeviceItem((ushort)vendorId, (ushort)productId);
            WinApiCalls.GetLastError();
        }

        public void RemoveAllowedDeviceItem(int vendorId, int productId)
        {
            var id = new UsbId((ushort)vendorId, (ushort)productId);


            // UsbId uses default struct equality, so the match is by vendor and product id.
            // The driver call below runs whether or not the pair was in the list.
            if (s_globalInst.AllowedDeviceList.Contains(id))
            {
                s_globalInst.AllowedDeviceList.Remove(id);
            }

            NativeMethods.RemoveAllowedDeviceItem((ushort)vendorId, (ushort)productId);
        }

        /// <summary>
        /// Scans ids in ascending order; with devices 0 and 3 added and neither removed, the result
        /// is 0 then 3.
        /// </summary>
        public IEnumerable<int> GetAvailableDeviceList()
        {
            List<int> availableList = new List<int>();

            for (int i = 0; i < s_globalInst.DeviceIdPresent.Length; i++)
            {
                if (s_globalInst.DeviceIdPresent[i])
                {
                    availableList.Add(i);
                }
            }
            return availableList;
        }

        //Get Device Info from Index
        public UsbBulkDevInfo GetDevInfo(int index)

        {
            UsbBulkDevInfo devInfo = new UsbBulkDevInfo();

            // A 0 return from the driver means no device at that index, and it is reported as a
            // PTIException.
            if (NativeMethods.GetDevInfoByIdx(index, ref devInfo) == 0)
            {
                throw new PTIException($"Index {index} is not found");
            }

            return devInfo;
        }
    }
}
