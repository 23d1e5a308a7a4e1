using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.IO.Bulk.Internal;

namespace ZenvoVo.IO.Bulk
{
	/// <summary>
	/// Wraps one driver device id, from 0 to 255. The open count is stored per id in
	/// UsbBulkManager, so it is shared by every instance opened on that id.
	/// </summary>
	public class UsbBulkDevice : IUsbBulkDevice, IDisposable
	{
		public const int MaxNumDevices = 256;

		/// <summary>
		/// A negative id leaves the object closed without calling the driver. Any other id opens
		/// immediately and may throw.
		/// </summary>
		public UsbBulkDevice(int id)
		{
			if (id < 0)
			{
				IsOpen = false;
				return;
			}

			Open(id);
		}

		/// <summary>
		/// Using a void constructor will set the device Id
		/// to -1 and set the IsOpen to false, and it will be up to
		/// the user to call Open(0-255).
		/// </summary>
		protected UsbBulkDevice()
			: this(-1)
		{
			// The chained constructor returns before it assigns DeviceId, which would leave it at
			// 0, so it is set to -1 here.
			IsOpen = false;
			DeviceId = -1;
		}

		#region Dispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		~UsbBulkDevice()
		{
			Dispose(false);
		}

		private bool _disposed;

		/// <summary>
		/// Only the disposing path closes the device and unregisters it. The finalizer path only
		/// logs.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_disposed)
			{
				Log.Trace("Already disposed");
				return;
			}

			if (disposing)
			{
				// Close needs the live DeviceHandle and adjusts the shared open count, so it runs
				// before the handle is zeroed.
				Close();
				DeviceHandle = 0;
				_disposed = true;

				// Removes this instance from the manager's list of removal-notification targets.
				UsbBulkManager.RemoveInstance(DeviceId, this);
			}

			Log.Debug("Dispose Completed");
			GC.SuppressFinalize(this);
		}

		#endregion Dispose

		#region Public Properties

		/// <summary>
		/// 0 means there is no handle. Close resets it to 0.
		/// </summary>
		private int DeviceHandle { get; set; }

		/// <summary>
		/// Gets the maximum read transfer size reported by the driver.
		/// </summary>
		public int ReadMaxTransferSize => NativeMethods.GetReadMaxTransferSize(DeviceHandle);

		/// <summary>
		/// Gets the maximum write transfer size reported by the driver.
		/// </summary>
		public int WriteMaxTransferSize => NativeMethods.GetWriteMaxTransferSize(DeviceHandle);

		/// <summary>
		/// Gets or sets the reduced read transfer size.
		/// </summary>
		public int ReadMaxTransferSizeDown
		{
			get => NativeMethods.GetReadMaxTransferSizeDown(DeviceHandle);

			set
			{
				// The driver reports failure by returning 0. The value is cast to uint, so -1
				// reaches the driver as 4294967295.
				if (NativeMethods.SetReadMaxTransferSizeDown(DeviceHandle, (uint) value) == 0)
				{
					throw new PTIException("ReadMaxTransferSizeDown could not be set");
				}
			}
		}

		/// <summary>
		/// Gets or sets the reduced write transfer size.
		/// </summary>
		public int WriteMaxTransferSizeDown
		{
			get => NativeMethods.GetWriteMaxTransferSizeDown(DeviceHandle);
			set
			{
				if (NativeMethods.SetWriteMaxTransferSizeDown(DeviceHandle, (uint) value) == 0)
				{
					throw new PTIException("WriteMaxTransferSizeDown could not be set");
				}
			}
		}

		/// <summary>
		/// Gets or sets the length of time in millisecond that the read from function will wait for a blocking usb
		/// read.
		/// </summary>
		public int ReadTimeout
		{
			// Returns the value last set here, not a value read from the driver, so it stays 0
			// until it is set.
			get => _readTimeout;
			set
			{
				NativeMethods.SetReadTimeout(DeviceHandle, value);
				_readTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets the length of time in millisecond that the write to function will wait for a blocking usb write.
		/// </summary>
		public int WriteTimeout
		{
			get => _writeTimeout;
			set
			{
				_writeTimeout = value;
				NativeMethods.SetWriteTimeout(DeviceHandle, value);
			}
		}

		/// <summary>
		/// Gets the timestamp of the moment the driver enumerated the device.
		/// </summary>
		public long DeviceEnumeratedAtTickCount => NativeMethods.GetEnumTickCount(DeviceHandle);

		/// <summary>
		/// Gets the vendor name.
		/// </summary>
		public string VendorName
		{
			get
			{
				// The name is cached after the first successful driver call. Until then, every get
				// asks the driver again and may return null.
				if (!string.IsNullOrEmpty(_vendorName))
				{
					return _vendorName;
				}

				// MaxNumDevices (256) is reused here as the character capacity of the buffer.
				var name = new StringBuilder(MaxNumDevices);
				if (NativeMethods.GetVendorName(DeviceHandle, name, (uint) name.Capacity) != 0)
				{
					_vendorName = name.ToString();
				}

				return _vendorName;
			}
		}

		/// <summary>
		/// Gets the name of the product.
		/// </summary>
		public string ProductName
		{
			get
			{
				if (!string.IsNullOrEmpty(_productName))
				{
					return _productName;
				}

				var name = new StringBuilder(MaxNumDevices);
				if (NativeMethods.GetProductName(DeviceHandle, name, (uint) name.Capacity) != 0)
				{
					_productName = name.ToString();
				}

				return _productName;
			}
		}

		/// <summary>
		/// Gets the serial number.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				if (!string.IsNullOrEmpty(_serialNumber))
				{
					return _serialNumber;
				}

				var serial = new StringBuilder(MaxNumDevices);
				if (NativeMethods.GetSN(DeviceHandle, serial, (uint) serial.Capacity) != 0)
				{
					_serialNumber = serial.ToString();
				}

				return _serialNumber;
			}
		}


		/// <summary>
		/// Gets a value indicating whether this <see cref="UsbBulkDevice" /> is open.
		/// </summary>
		/// <value>
		/// <c>true</c> if open; otherwise, <c>false</c>.
		/// </value>
		public bool IsOpen { get; private set; }

		/// <summary>
		/// Gets the device identifier.
		/// </summary>
		public int DeviceId { get; private set; }

		private UsbBulkMode _readMode;

		/// <summary>
		/// Gets or sets the device read mode.
		/// </summary>
		/// <value>
		/// Determines how the Read method will behave.  It will not read past the specified data unless the mode is set to
		/// allow a short read.
		/// </value>
		public UsbBulkMode ReadMode
		{
			get
			{
				// Reads the live driver mode rather than _readMode, so it also reflects changes
				// made through the WriteMode setter.
				if ((NativeMethods.GetMode(DeviceHandle) & (uint) UsbBulkMode.UsbbulkModeBitAllowShortRead) !=
				    (uint) UsbBulkMode.UsbbulkModeBitAllowShortRead)
					return UsbBulkMode.UsbbulkModeBitDefault;

				return UsbBulkMode.UsbbulkModeBitAllowShortRead;
			}
			set
			{
				// Any value other than AllowShortRead is stored as Default. The write bit comes
				// from the WriteMode getter, which reads the driver, so setting the read mode
				// keeps the write mode.
				_readMode = value != UsbBulkMode.UsbbulkModeBitAllowShortRead ? UsbBulkMode.UsbbulkModeBitDefault : value;
				if (NativeMethods.SetMode(DeviceHandle, (uint) _readMode | (uint) WriteMode) == 0)
				{
					throw new PTIException("ReadMode could not be set");
				}
			}
		}

		private UsbBulkMode _writeMode;

		/// <summary>
		/// Gets or sets the device write mode.
		/// </summary>
		/// <value>
		/// Determines how the Write method will behave.  It will not write past the specified data unless the mode is set
		/// to allow a short write.
		/// </value>
		public UsbBulkMode WriteMode
		{
			get
			{
				if ((NativeMethods.GetMode(DeviceHandle) & (uint) UsbBulkMode.UsbbulkModeBitAllowShortWrite) !=
				    (uint) UsbBulkMode.UsbbulkModeBitAllowShortWrite)
					return UsbBulkMode.UsbbulkModeBitDefault;

				return UsbBulkMode.UsbbulkModeBitAllowShortWrite;
			}
			set
			{
				// Any value other than AllowShortWrite is stored as Default. The read bit is read
				// back from the driver through ReadMode.
				_writeMode = value != UsbBulkMode.UsbbulkModeBitAllowShortWrite
					? UsbBulkMode.UsbbulkModeBitDefault
					: value;
				if (NativeMethods.SetMode(DeviceHandle, (uint) ReadMode | (uint) _writeMode) == 0)
				{
					throw new PTIException("WriteMode could not be set");
				}
			}
		}

		/// <summary>
		/// Gets the product identifier.
		/// </summary>
		public int ProductId { get; private set; }

		/// <summary>
		/// Gets the vendor identifier.
		/// </summary>
		public int VendorId { get; private set; }

		/// <summary>
		/// Gets the interface no.
		/// </summary>
		public byte InterfaceNo { get; private set; }

		/// <summary>
		/// Gets the name of the device.
		/// </summary>
		public string DeviceName { get; private set; }

		private int OpenCnt
		{
			// The count lives in the manager and is indexed by DeviceId.
			get => UsbBulkManager.GetOpenCount(DeviceId);
			set => UsbBulkManager.SetOpenCount(DeviceId, value);
		}

		public event EventHandler OnRemove
		{
			// Add an OnRemove Event callback to our delegate list
			add
			{
				// Registers this instance under the DeviceId current at subscription time. A later
				// Open(id) with another id does not move the registration.
				UsbBulkManager.AddDevice(DeviceId,this); 
				UsbBulkManager.AddEventHandler(this,value);
			}

			// Remove an OnRemove Event callback from our delegate list
			remove
			{
				// Removes one registration entry for the current DeviceId together with the
				// handler.
				UsbBulkManager.RemoveInstance(DeviceId, this);
				UsbBulkManager.RemoveEventHandler(this, value);
			}
		}

		#endregion Public Properties

		#region Public Methods

		public override string ToString()
		{
			if (!IsOpen)
			{
				return "Not Connected";
			}

			// The serial number is fetched from the driver on first use.
			return SerialNumber;
		}

		/// <summary>
		/// Resets the configured input pipe.
		/// </summary>
		public int ResetINPipe() => NativeMethods.ResetINPipe(DeviceHandle);

		/// <summary>
		/// Resets the configured output pipe.
		/// </summary>
		public int ResetOUTPipe() => NativeMethods.ResetOUTPipe(DeviceHandle);


		/// <summary>
		/// Resets the device.
		/// </summary>
		public int ResetDevice() => NativeMethods.ResetDevice(DeviceHandle);


		/// <summary>
		/// Will flush all pending data from the in pipe on the driver.
		/// </summary>
		/// <returns>Bytes Flushed</returns>
		public int FlushRx() => NativeMethods.FlushRx(DeviceHandle);

		/// <summary>
		/// Cancels the pending read immediately.  An Open() must be called prior to this method.
		/// </summary>
		public void CancelRead() => NativeMethods.CancelRead(DeviceHandle);


		/// <summary>
		/// Opens the device with the specified device identifier.
		/// </summary>
		/// <param name="id">The device identifier.</param>
		public void Open(int id)
		{
			// Ids of 256 and above are rejected before DeviceId changes.
			if (id >= MaxNumDevices)
			{
				throw new PTIException(string.Format("Id is out of range Allowed id are 0 - {0}", MaxNumDevices - 1),
					new IndexOutOfRangeException());
			}

			// Another id needs its own handle and descriptor, so the old device is closed and its
			// cached details are dropped before DeviceId changes.
			if (id != DeviceId)
			{
				Close();
				_initialized = false;
				_serialNumber = _vendorName = _productName = null;
			}

			DeviceId = id;
			Open();
		}

		/// <summary>
		/// Opens DeviceId as it current is.
		/// </summary>
		public void Open()
		{
			// Opening an instance that is already open returns early, so the shared count rises
			// only once per instance.
			if (IsOpen)
			{
				return;
			}

			DeviceHandle = NativeMethods.Open((uint) DeviceId);

			// A 0 handle means the driver has no device at this id.
			if (DeviceHandle == 0)
			{
				throw new PTIException(string.Format(CultureInfo.CurrentCulture, "Invalid id used, {0} does not exist",
					DeviceId));
			}

			// The descriptor and device info are read only on the first successful open of an id.
			// Later reopens of that id reuse ProductId, VendorId, InterfaceNo and DeviceName.
			if (!_initialized)
			{
				var info = new UsbBulkDevInfo();
				var configDescriptor = new byte[255];

				// The descriptor bytes are only used to test success. A 0 return from the driver
				// means failure, and the handle just opened is closed again.
				if (NativeMethods.GetConfigDescriptor(DeviceHandle, configDescriptor, configDescriptor.Length) == 0)
				{
					NativeMethods.Close(DeviceHandle);
					DeviceHandle = 0;
					throw new PTIException("The config descriptor could not retrieved");
				}

				NativeMethods.GetDevInfo(DeviceHandle, ref info);

				ProductId = info.ProductId;
				VendorId = info.VendorId;
				InterfaceNo = info.InterfaceNo;
				DeviceName = info.acDevName.GetString();

				_initialized = true;
			}

			// The count and IsOpen change only after the steps above succeed, so a throw leaves
			// both unchanged.
			OpenCnt++;
			IsOpen = true;
			Log.Trace(DeviceName + " open");
		}

		/// <summary>
		/// Closes the device id associated with DeviceId if open.
		/// </summary>
		public void Close()
		{
			if (!IsOpen)
			{
				return;
			}

			// The count drops once for each Open that succeeded on this instance.
			NativeMethods.Close(DeviceHandle);
			IsOpen = false;

			OpenCnt--;

			DeviceHandle = 0;
			Log.Trace(DeviceName + " closed");
		}

		/// <summary>
		/// Reads the specified buffer with the specified amount.
		/// </summary>
		/// <param name="data">The buffer to receive the input data.</param>
		public int Read(byte[] data)
		{
			// Both untimed reads pass TimeSpan.Zero, which is 0 ms, to the same native read that
			// ReadTimed uses.
			return ReadTimed(data, data.Length, TimeSpan.Zero);
		}

		public int Read(byte[] data, int bytesToRead)
		{
			return ReadTimed(data, bytesToRead, TimeSpan.Zero);
		}

		public int ReadTimed(byte[] data, int read, TimeSpan timeOut)
		{
			return ReadTimedImpl(data, read, timeOut);
		}

		protected int ReadTimedImpl(byte[] data, int read, TimeSpan timeOut)
		{
			CheckOpen();

			// TotalMilliseconds is truncated to int, so 1.9 ms becomes 1.
			var ret = NativeMethods.Read(DeviceHandle, data, read, (int) timeOut.TotalMilliseconds);

			if (Log.IsTraceEnabled() && ret > 0)
			{
				// Logs the whole buffer, not just the ret bytes that were read.
				Log.Trace("<< " + data.ByteArrayToHexString(", "));
			}

			return ret;
		}

		/// <summary>
		/// Writes the specified buffer with the specified amount.
		/// </summary>
		/// <param name="data">The buffer that contains the data to write.</param>
		public int Write(byte[] data)
		{
			return WriteImpl(data, data.Length);
		}

		public int Write(byte[] data, int bytesToWrite)
		{
			return WriteImpl(data, bytesToWrite);
		}


		public int WriteTimed(byte[] data, int bytesToWrite, TimeSpan timeout)
		{
			return WriteImpl(data, bytesToWrite, (int) timeout.TotalMilliseconds);
		}


		private int WriteImpl([In] byte[] data, int bytesToWrite, int? timeoutMs = null)
		{
			// Null data is rejected before the open check.
			Ensure.IsNotNull(nameof(data), data);
			CheckOpen();

			if (Log.IsTraceEnabled() && bytesToWrite > 0)
			{
				Log.Trace(">> " + data.ByteArrayToHexString(", "));
			}

			// Only WriteTimed supplies a timeout. Both Write overloads use the untimed native
			// write.
			if (timeoutMs.HasValue)
			{
				return NativeMethods.WriteTimed(DeviceHandle, data, bytesToWrite, timeoutMs.Value);
			}

			return NativeMethods.Write(DeviceHandle, data, bytesToWrite);
		}


		public int SendSetupReq(ref UsbBulkSetupRequest setupRequest, IntPtr buffer, ref uint bufferSize, uint timeOut)
		{
			return NativeMethods.SetupRequest(DeviceHandle, ref setupRequest, buffer, ref bufferSize, timeOut);
		}

		public unsafe int SendSetupReq(ref UsbBulkSetupRequest setupRequest, byte[] buffer, ref uint bufferSize, uint timeOut)
		{
			// The array is pinned for the native call, so the GC cannot move it while the driver
			// reads or writes it.
			fixed (byte* pBuffer = buffer)
			{
				return SendSetupReq(ref setupRequest, (IntPtr) pBuffer, ref bufferSize, timeOut);
			}
		}

		public int SendSetupReq(byte bRequestType, byte bRequest, int wValue, int wIndex,
			int wLength, byte[] buffer, ref int bufferSize, int timeOut)
		{
			// The driver takes the size as ref uint. This local carries the size the driver
			// reports back into the int ref parameter.
			uint bufferLenWatcher = (uint) bufferSize;

			UsbBulkSetupRequest req;
			req.bRequestType = bRequestType;
			req.bRequest = bRequest;
			// The setup fields are 16-bit, so wider values are truncated. For example, 0x12345
			// becomes 0x2345.
			req.wValue = (ushort) wValue;
			req.wIndex = (ushort) wIndex;
			req.wLength = (ushort) wLength;

			var status = SendSetupReq(ref req,
				buffer,
				ref bufferLenWatcher,
				(uint) timeOut);

			bufferSize = (int) bufferLenWatcher;
			return status;
		}

		#endregion Public Methods

		#region Private Methods

		private void CheckOpen()
		{
			if (!IsOpen)
			{
				throw new PTIException(MethodBase.GetCurrentMethod().Name + " was called before Open()");
			}
		}
		#endregion Private Methods

		private string _serialNumber;
		private string _vendorName;
		private string _productName;
		private int _readTimeout;
		private int _writeTimeout;
		private bool _initialized;

		private static readonly ILog Log = LogProvider.For<UsbBulkDevice>();
	}
}
