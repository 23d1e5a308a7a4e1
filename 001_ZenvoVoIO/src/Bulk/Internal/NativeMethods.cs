/*
 * Wraps one native USB bulk-transfer library behind a single set of internal static methods, so
 * callers never choose between the 32-bit and 64-bit builds. Every native entry point is declared
 * twice, once against each architecture's DLL path, under matching private names ending in _86 and
 * _64. Each internal wrapper tests Environment.Is64BitProcess on every call and forwards its
 * arguments unchanged to the matching declaration, at most narrowing or widening the return value.
 * Because a DllImport library is bound only on the first call to one of its methods, a process
 * only loads the DLL for its own bitness, and the other DLL is never touched. The class keeps no
 * state of its own; any device or session state lives in the native library, reached through the
 * int device handle that Open returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenvoVo.IO.Bulk.Internal {
	/// <summary>
	/// Holds the native declarations and their bitness-dispatching wrappers. The two sets of
	/// declarations must keep the same parameter lists, or the wrappers for one bitness will stop
	/// compiling or will marshal differently from the other.
	/// </summary>
	internal static class NativeMethods {
		/// <summary>
		/// Relative paths, one per architecture; a 32-bit process must be able to resolve the first
		/// and a 64-bit process the second, and a missing file only surfaces as
		/// DllNotFoundException on the first call that needs it.
		/// </summary>
		private const string x86LibName = "runtimes\\win-x86\\native\\usbbulk_x86.dll";
		private const string x64LibName = "runtimes\\win-x64\\native\\usbbulk_x64.dll";

		/// <summary>
		/// The x86 declarations start here. SetLastError = true makes the marshaller save the
		/// native last-error value right after each call, so callers can read it with
		/// Marshal.GetLastWin32Error before any other interop call overwrites it.
		/// </summary>
		[DllImport(x86LibName, EntryPoint = "USBBULK_Read", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Read_86(int hDevice, byte[] pBuffer, int bytesToRead);

		/// <summary>
		/// Reuses the name _Read_86 as an overload that binds to the timed entry point; C# picks it
		/// by the extra UInt32 argument, while EntryPoint decides which native export is actually
		/// called.
		/// </summary>
		[DllImport(x86LibName, EntryPoint = "USBBULK_ReadTimed", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Read_86(int hDevice, byte[] pBuffer, int bytesToRead, UInt32 ms);

		[DllImport(x86LibName, EntryPoint = "USBBULK_Write", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Write_86(int hDevice, byte[] pBuffer, int bytesToWrite);

		[DllImport(x86LibName, EntryPoint = "USBBULK_WriteTimed", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _WriteTimed_86(int hDevice, byte[] pBuffer, int bytesToWrite, UInt32 ms);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetConfigDescriptor", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _GetConfigDescriptor_86(int hDevice, byte[] pBuffer, int bufferSize);

		/// <summary>
		/// Receives a managed delegate that the marshaller turns into a native function pointer;
		/// the marshaller keeps the delegate alive only for the length of this call, so the caller
		/// must hold a reference for as long as the native side may invoke it.
		/// </summary>
		[DllImport(x86LibName, EntryPoint = "USBBULK_Init", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _Init_86(UsbBulkNotificationFunc pfNotification, IntPtr pContext);

		[DllImport(x86LibName, EntryPoint = "USBBULK_Close", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _Close_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_Open", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Open_86(UInt32 devIndex);

		[DllImport(x86LibName, EntryPoint = "USBBULK_AddAllowedDeviceItem", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _AddAllowedDeviceItem_86(UInt16 vendorId, UInt16 productId);

		[DllImport(x86LibName, EntryPoint = "USBBULK_RemoveAllowedDeviceItem", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _RemoveAllowedDeviceItem_86(UInt16 vendorId, UInt16 productId);

		[DllImport(x86LibName, EntryPoint = "USBBULK_CancelRead", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _CancelRead_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetReadMaxTransferSize", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetReadMaxTransferSize_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetWriteMaxTransferSize", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetWriteMaxTransferSize_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_ResetINPipe", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _ResetINPipe_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_ResetOUTPipe", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _ResetOUTPipe_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_ResetDevice", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _ResetDevice_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_SetReadTimeout", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _SetReadTimeout_86(int hDevice, int timeout);

		[DllImport(x86LibName, EntryPoint = "USBBULK_SetWriteTimeout", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _SetWriteTimeout_86(int hDevice, int timeout);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetEnumTickCount", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetEnumTickCount_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetReadMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetReadMaxTransferSizeDown_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetWriteMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetWriteMaxTransferSizeDown_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_SetWriteMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _SetWriteMaxTransferSizeDown_86(int hDevice, UInt32 transferSize);

		[DllImport(x86LibName, EntryPoint = "USBBULK_SetReadMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _SetReadMaxTransferSizeDown_86(int hDevice, UInt32 transferSize);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetDriverVersion", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetDriverVersion_86();

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetVersion", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetVersion_86();

		/// <summary>
		/// The four string getters use CharSet.Ansi with LPStr, so the StringBuilder is passed as a
		/// single-byte character buffer and converted back after the call; BestFitMapping = false
		/// stops characters with no ANSI equivalent from being silently replaced with look-alikes.
		/// </summary>
		[DllImport(x86LibName, EntryPoint = "USBBULK_GetSN", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetSN_86(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pBuffer, UInt32 bufferSize);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetDriverCompileDate", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetDriverCompileDate_86([MarshalAs(UnmanagedType.LPStr)] StringBuilder s, UInt32 size);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetVendorName", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetVendorName_86(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder s, UInt32 size);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetProductName", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetProductName_86(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder s, UInt32 size);

		[DllImport(x86LibName, EntryPoint = "USBBULK_SetMode", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _SetMode_86(int hDevice, UInt32 mode);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetMode", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetMode_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_FlushRx", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _FlushRx_86(int hDevice);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetDevInfo", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _GetDevInfo_86(int hDevice, ref UsbBulkDevInfo pDevInfo);

		[DllImport(x86LibName, EntryPoint = "USBBULK_GetDevInfoByIdx", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _GetDevInfoByIdx_86(int index, ref UsbBulkDevInfo pDevInfo);

		/// <summary>
		/// Unlike the other calls, the data buffer is a raw IntPtr, so the caller must supply
		/// unmanaged or pinned memory that stays valid for the whole call; bufferSize is passed by
		/// reference so the native side can write a new value back into it.
		/// </summary>
		[DllImport(x86LibName, EntryPoint = "USBBULK_SetupRequest", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		static extern private int _SetupRequest_86(int hDevice, ref UsbBulkSetupRequest pSetupRequest, IntPtr pBuffer, ref UInt32 bufferSize, UInt32 timeOut);

		/// <summary>
		/// The x64 declarations mirror the x86 block entry for entry, differing only in the library
		/// path and the _64 suffix.
		/// </summary>
		[DllImport(x64LibName, EntryPoint = "USBBULK_Read", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Read_64(int hDevice, byte[] pBuffer, int bytesToRead);

		[DllImport(x64LibName, EntryPoint = "USBBULK_ReadTimed", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Read_64(int hDevice, byte[] pBuffer, int bytesToRead, UInt32 ms);

		[DllImport(x64LibName, EntryPoint = "USBBULK_Write", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Write_64(int hDevice, byte[] pBuffer, int bytesToWrite);

		[DllImport(x64LibName, EntryPoint = "USBBULK_WriteTimed", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _WriteTimed_64(int hDevice, byte[] pBuffer, int bytesToWrite, UInt32 ms);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetConfigDescriptor", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _GetConfigDescriptor_64(int hDevice, byte[] pBuffer, int bufferSize);

		[DllImport(x64LibName, EntryPoint = "USBBULK_Init", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _Init_64(UsbBulkNotificationFunc pfNotification, IntPtr pContext);

		[DllImport(x64LibName, EntryPoint = "USBBULK_Close", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _Close_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_Open", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _Open_64(UInt32 devIndex);

		[DllImport(x64LibName, EntryPoint = "USBBULK_AddAllowedDeviceItem", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _AddAllowedDeviceItem_64(UInt16 vendorId, UInt16 productId);

		[DllImport(x64LibName, EntryPoint = "USBBULK_RemoveAllowedDeviceItem", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _RemoveAllowedDeviceItem_64(UInt16 vendorId, UInt16 productId);

		[DllImport(x64LibName, EntryPoint = "USBBULK_CancelRead", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _CancelRead_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetReadMaxTransferSize", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetReadMaxTransferSize_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetWriteMaxTransferSize", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetWriteMaxTransferSize_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_ResetINPipe", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _ResetINPipe_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_ResetOUTPipe", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _ResetOUTPipe_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_ResetDevice", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _ResetDevice_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_SetReadTimeout", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _SetReadTimeout_64(int hDevice, int timeout);

		[DllImport(x64LibName, EntryPoint = "USBBULK_SetWriteTimeout", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _SetWriteTimeout_64(int hDevice, int timeout);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetEnumTickCount", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetEnumTickCount_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetReadMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetReadMaxTransferSizeDown_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetWriteMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetWriteMaxTransferSizeDown_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_SetWriteMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _SetWriteMaxTransferSizeDown_64(int hDevice, UInt32 transferSize);

		[DllImport(x64LibName, EntryPoint = "USBBULK_SetReadMaxTransferSizeDown", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _SetReadMaxTransferSizeDown_64(int hDevice, UInt32 transferSize);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetDriverVersion", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetDriverVersion_64();

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetVersion", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetVersion_64();

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetSN", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetSN_64(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pBuffer, UInt32 bufferSize);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetDriverCompileDate", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetDriverCompileDate_64([MarshalAs(UnmanagedType.LPStr)] StringBuilder s, UInt32 size);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetVendorName", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetVendorName_64(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder s, UInt32 size);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetProductName", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
		static extern private UInt32 _GetProductName_64(int hDevice, [MarshalAs(UnmanagedType.LPStr)] StringBuilder s, UInt32 size);

		[DllImport(x64LibName, EntryPoint = "USBBULK_SetMode", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _SetMode_64(int hDevice, UInt32 mode);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetMode", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private UInt32 _GetMode_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_FlushRx", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _FlushRx_64(int hDevice);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetDevInfo", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private void _GetDevInfo_64(int hDevice, ref UsbBulkDevInfo pDevInfo);

		[DllImport(x64LibName, EntryPoint = "USBBULK_GetDevInfoByIdx", CharSet = CharSet.Auto, SetLastError = true)]
		static extern private int _GetDevInfoByIdx_64(int index, ref UsbBulkDevInfo pDevInfo);

		[DllImport(x64LibName, EntryPoint = "USBBULK_SetupRequest", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		static extern private int _SetupRequest_64(int hDevice, ref UsbBulkSetupRequest pSetupRequest, IntPtr pBuffer, ref UInt32 bufferSize, UInt32 timeOut);

		/// <summary>
		/// Signature of the notification callback that Init registers. With no calling convention
		/// given, it is marshalled with the platform default, which the native callback type must
		/// match, or the stack will be corrupted on 32-bit.
		/// </summary>
		internal delegate void UsbBulkNotificationFunc(IntPtr context, UInt32 deviceIndex, UsbBulkDeviceEvent deviceEvent);

		/// <summary>
		/// Chooses between the untimed and timed native reads: a timeOut of exactly 0 calls
		/// USBBULK_Read, and any other value calls USBBULK_ReadTimed. The cast to UInt32
		/// reinterprets negative values, so a timeOut of -1 reaches the native side as 4294967295.
		/// The result is the native int return value, unchanged.
		/// </summary>
		internal static int Read(int hDevice, byte[] pBuffer, int numBytes, int timeOut) {
			if (Environment.Is64BitProcess) {
				if (timeOut == 0) {
					return _Read_64(hDevice, pBuffer, numBytes);
				}
				return _Read_64(hDevice, pBuffer, numBytes, (UInt32)timeOut);
			}
			else {
				if (timeOut == 0) {
					return _Read_86(hDevice, pBuffer, numBytes);
				}
				return _Read_86(hDevice, pBuffer, numBytes, (UInt32)timeOut);
			}
		}

		/// <summary>
		/// Always calls the untimed native write. Callers that need a time limit use WriteTimed
		/// instead, since this method takes no timeout at all.
		/// </summary>
		internal static int Write(int hDevice, byte[] pBuffer, int numBytes) {
			if (Environment.Is64BitProcess) {
				return _Write_64(hDevice, pBuffer, numBytes);
			}
			return _Write_86(hDevice, pBuffer, numBytes);
		}

		/// <summary>
		/// Unlike Read, this method has no zero special case: a timeOut of 0 is passed to
		/// USBBULK_WriteTimed as 0, not redirected to the untimed write.
		/// </summary>
		internal static int WriteTimed(int hDevice, byte[] pBuffer, int numBytes, int timeOut) {
			if (Environment.Is64BitProcess) {
				return _WriteTimed_64(hDevice, pBuffer, numBytes, (UInt32)timeOut);
			}
			return _WriteTimed_86(hDevice, pBuffer, numBytes, (UInt32)timeOut);
		}

		/// <summary>
		/// Fills the caller's byte array; size is passed separately, so it must not exceed
		/// pBuffer.Length, or the native side can write past the managed array.
		/// </summary>
		internal static int GetConfigDescriptor(int hDevice, byte[] pBuffer, int size) {
			if (Environment.Is64BitProcess) {
				return _GetConfigDescriptor_64(hDevice, pBuffer, size);
			}
			return _GetConfigDescriptor_86(hDevice, pBuffer, size);
		}

		/// <summary>
		/// Registers the notification callback and its opaque context pointer. pContext is passed
		/// to the native side unchanged and comes back as the first argument of
		/// UsbBulkNotificationFunc.
		/// </summary>
		internal static void Init(UsbBulkNotificationFunc pfNotification, IntPtr pContext) {
			if (Environment.Is64BitProcess) {
				_Init_64(pfNotification, pContext);
			}
			else {
				_Init_86(pfNotification, pContext);
			}
		}

		/// <summary>
		/// Narrows the native UInt32 to int with an unchecked cast, so a value above
		/// Int32.MaxValue, such as 0x80000000, comes back as a negative number.
		/// </summary>
		internal static int GetOsDriverVersion() {
			if (Environment.Is64BitProcess) {
				return (int)_GetDriverVersion_64();
			}
			return (int)_GetDriverVersion_86();
		}

		internal static int GetUsbBulkVersion() {
			if (Environment.Is64BitProcess) {
				return (int)_GetVersion_64();
			}
			return (int)_GetVersion_86();
		}

		/// <summary>
		/// The native UInt32 result is implicitly widened to UInt64, so no value can wrap. capacity
		/// should match driverCompileDate.Capacity, because the marshaller sizes the native buffer
		/// from the StringBuilder and not from this argument.
		/// </summary>
		internal static UInt64 GetDriverCompileDate(StringBuilder driverCompileDate, UInt32 capacity) {
			if (Environment.Is64BitProcess) {
				return _GetDriverCompileDate_64(driverCompileDate, capacity);
			}
			return _GetDriverCompileDate_86(driverCompileDate, capacity);
		}

		/// <summary>
		/// Opens a device by its enumeration index and returns the int handle that every per-device
		/// wrapper below expects as hDevice.
		/// </summary>
		internal static int Open(UInt32 id) {
			if (Environment.Is64BitProcess) {
				return _Open_64(id);
			}
			return _Open_86(id);
		}

		/// <summary>
		/// Same buffer rule as GetDriverCompileDate: pBufferCapacity should match pBuffer.Capacity.
		/// The UInt32 result is widened to UInt64 without change.
		/// </summary>
		internal static UInt64 GetSN(int hDevice, StringBuilder pBuffer, UInt32 pBufferCapacity) {
			if (Environment.Is64BitProcess) {
				return _GetSN_64(hDevice, pBuffer, pBufferCapacity);
			}
			return _GetSN_86(hDevice, pBuffer, pBufferCapacity);
		}

		/// <summary>
		/// Releases the handle on the native side; any later use of the same hDevice value is up to
		/// the native library.
		/// </summary>
		internal static void Close(int hDevice) {
			if (Environment.Is64BitProcess) {
				_Close_64(hDevice);
			}
			else {
				_Close_86(hDevice);
			}
		}

		/// <summary>
		/// The add and remove wrappers take no device handle, so they act on library-wide state and
		/// are meant to be called before or between Open calls, not on one device.
		/// </summary>
		internal static void AddAllowedDeviceItem(UInt16 vendorId, UInt16 productId) {
			if (Environment.Is64BitProcess) {
				_AddAllowedDeviceItem_64(vendorId, productId);
			}
			else {
				_AddAllowedDeviceItem_86(vendorId, productId);
			}
		}

		internal static void RemoveAllowedDeviceItem(UInt16 vendorId, UInt16 productId) {
			if (Environment.Is64BitProcess) {
				_RemoveAllowedDeviceItem_64(vendorId, productId);
			}
			else {
				_RemoveAllowedDeviceItem_86(vendorId, productId);
			}
		}

		/// <summary>
		/// Takes a plain enumeration index rather than a handle; pDevInfo is passed by reference so
		/// the native call fills the caller's struct in place, and the int status is returned
		/// unchanged.
		/// </summary>
		internal static int GetDevInfoByIdx(int index, ref UsbBulkDevInfo pDevInfo) {
			if (Environment.Is64BitProcess) {
				return _GetDevInfoByIdx_64(index, ref pDevInfo);
			}
			return _GetDevInfoByIdx_86(index, ref pDevInfo);
		}

		/// <summary>
		/// The four transfer-size getters all narrow UInt32 to int in the same unchecked way, so a
		/// native size of 0xFFFFFFFF would come back as -1.
		/// </summary>
		internal static int GetReadMaxTransferSize(int hDevice) {
			if (Environment.Is64BitProcess) {
				return (int)_GetReadMaxTransferSize_64(hDevice);
			}
			return (int)_GetReadMaxTransferSize_86(hDevice);
		}

		internal static int GetWriteMaxTransferSize(int hDevice) {
			if (Environment.Is64BitProcess) {
				return (int)_GetWriteMaxTransferSize_64(hDevice);
			}
			return (int)_GetWriteMaxTransferSize_86(hDevice);
		}

		/// <summary>
		/// Reads the current value of the Down limit for the IN direction, the counterpart of
		/// SetReadMaxTransferSizeDown below.
		/// </summary>
		internal static int GetReadMaxTransferSizeDown(int hDevice) {
			if (Environment.Is64BitProcess) {
				return (int)_GetReadMaxTransferSizeDown_64(hDevice);
			}
			return (int)_GetReadMaxTransferSizeDown_86(hDevice);
		}

		/// <summary>
		/// Both Down setters pass value straight through as UInt32 and widen the native UInt32
		/// result to UInt64, so unlike the getters their result never turns negative.
		/// </summary>
		internal static UInt64 SetReadMaxTransferSizeDown(int hDevice, UInt32 value) {
			if (Environment.Is64BitProcess) {
				return _SetReadMaxTransferSizeDown_64(hDevice, value);
			}
			return _SetReadMaxTransferSizeDown_86(hDevice, value);
		}

		internal static int GetWriteMaxTransferSizeDown(int hDevice) {
			if (Environment.Is64BitProcess) {
				return (int)_GetWriteMaxTransferSizeDown_64(hDevice);
			}
			return (int)_GetWriteMaxTransferSizeDown_86(hDevice);
		}

		internal static UInt64 SetWriteMaxTransferSizeDown(int hDevice, UInt32 value) {
			if (Environment.Is64BitProcess) {
				return _SetWriteMaxTransferSizeDown_64(hDevice, value);
			}
			return _SetWriteMaxTransferSizeDown_86(hDevice, value);
		}

		/// <summary>
		/// Both timeout setters pass the int through unchanged to the native side, so a negative
		/// value arrives as that negative int with no conversion.
		/// </summary>
		internal static void SetReadTimeout(int hDevice, int value) {
			if (Environment.Is64BitProcess) {
				_SetReadTimeout_64(hDevice, value);
			}
			else {
				_SetReadTimeout_86(hDevice, value);
			}
		}

		internal static void SetWriteTimeout(int hDevice, int value) {
			if (Environment.Is64BitProcess) {
				_SetWriteTimeout_64(hDevice, value);
			}
			else {
				_SetWriteTimeout_86(hDevice, value);
			}
		}

		/// <summary>
		/// Widening UInt32 to Int64 keeps every native value non-negative; 4294967295 stays
		/// 4294967295 here, whereas the int-returning getters would give -1.
		/// </summary>
		internal static Int64 GetEnumTickCount(int hDevice) {
			if (Environment.Is64BitProcess) {
				return _GetEnumTickCount_64(hDevice);
			}
			return _GetEnumTickCount_86(hDevice);
		}

		/// <summary>
		/// Vendor and product name share the buffer rule of GetSN: the capacity argument should
		/// equal the StringBuilder's Capacity, and the UInt32 result is widened to UInt64.
		/// </summary>
		internal static UInt64 GetVendorName(int hDevice, StringBuilder vendorName, UInt32 vendorNameCapacity) {
			if (Environment.Is64BitProcess) {
				return _GetVendorName_64(hDevice, vendorName, vendorNameCapacity);
			}
			return _GetVendorName_86(hDevice, vendorName, vendorNameCapacity);
		}

		internal static UInt64 GetProductName(int hDevice, StringBuilder productName, UInt32 productNameCapacity) {
			if (Environment.Is64BitProcess) {
				return _GetProductName_64(hDevice, productName, productNameCapacity);
			}
			return _GetProductName_86(hDevice, productName, productNameCapacity);
		}

		/// <summary>
		/// GetMode and SetMode both narrow the native UInt32 result to int, so large mode values or
		/// results come back negative.
		/// </summary>
		internal static int GetMode(int hDevice) {
			if (Environment.Is64BitProcess) {
				return (int)_GetMode_64(hDevice);
			}
			return (int)_GetMode_86(hDevice);
		}

		/// <summary>
		/// The mode argument stays UInt32 on the way in, so only the return value passes through
		/// the int cast.
		/// </summary>
		internal static int SetMode(int hDevice, UInt32 mode) {
			if (Environment.Is64BitProcess) {
				return (int)_SetMode_64(hDevice, mode);
			}
			return (int)_SetMode_86(hDevice, mode);
		}

		/// <summary>
		/// The three reset wrappers return the native int status unchanged, with no translation
		/// into exceptions.
		/// </summary>
		internal static int ResetINPipe(int hDevice) {
			if (Environment.Is64BitProcess) {
				return _ResetINPipe_64(hDevice);
			}
			return _ResetINPipe_86(hDevice);
		}

		internal static int ResetOUTPipe(int hDevice) {
			if (Environment.Is64BitProcess) {
				return _ResetOUTPipe_64(hDevice);
			}
			return _ResetOUTPipe_86(hDevice);
		}

		/// <summary>
		/// Acts on the whole device rather than a single pipe, in contrast to ResetINPipe and
		/// ResetOUTPipe above.
		/// </summary>
		internal static int ResetDevice(int hDevice) {
			if (Environment.Is64BitProcess) {
				return _ResetDevice_64(hDevice);
			}
			return _ResetDevice_86(hDevice);
		}

		/// <summary>
		/// Returns the native int result of the flush without interpreting it; any meaning of its
		/// values is left to the caller.
		/// </summary>
		internal static int FlushRx(int hDevice) {
			if (Environment.Is64BitProcess) {
				return _FlushRx_64(hDevice);
			}
			return _FlushRx_86(hDevice);
		}

		/// <summary>
		/// Returns nothing, so a caller cannot learn from this call whether a read was actually
		/// pending or was cancelled.
		/// </summary>
		internal static void CancelRead(int hDevice) {
			if (Environment.Is64BitProcess) {
				_CancelRead_64(hDevice);
			}
			else {
				_CancelRead_86(hDevice);
			}
		}

		/// <summary>
		/// The per-handle form of GetDevInfoByIdx; it returns nothing, so the caller only sees
		/// whatever the native side wrote into pDevInfo.
		/// </summary>
		internal static void GetDevInfo(int hDevice, ref UsbBulkDevInfo pDevInfo) {
			if (Environment.Is64BitProcess) {
				_GetDevInfo_64(hDevice, ref pDevInfo);
			}
			else {
				_GetDevInfo_86(hDevice, ref pDevInfo);
			}
		}

		/// <summary>
		/// Both ref parameters are passed straight through, so after the call setupRequest and
		/// bufferSize hold whatever the native side wrote back, and the int status is returned
		/// unchanged.
		/// </summary>
		internal static int SetupRequest(int hDevice, ref UsbBulkSetupRequest setupRequest, IntPtr buffer, ref UInt32 bufferSize, UInt32 timeOut) {
			if (Environment.Is64BitProcess) {
				return _SetupRequest_64(hDevice, ref setupRequest, buffer, ref bufferSize, timeOut);
			}
			return _SetupRequest_86(hDevice, ref setupRequest, buffer, ref bufferSize, timeOut);
		}
	}
}
