using System;
using System.Runtime.InteropServices;

// ReSharper disable InconsistentNaming
namespace ZenvoVo.Dongle.Internal
{
	/// <summary>
	/// Provides access to the underlying Rockey
	/// </summary>
	internal class NativeMethods : IDisposable
	{
		/// <summary>
		/// The developer ID
		/// </summary>
		private const uint MDeveloperId = 0x00000000;

		/// <summary>
		/// The find device operation
		/// </summary>
        private const ushort MRyFind = 1;

        /// <summary>
        /// The open device operation
        /// </summary>
		private const ushort MRyOpen = 3;

        /// <summary>
        /// The close device operation
        /// </summary>
		private const ushort MRyClose = 4;

		/// <summary>
		/// The read device's secdense enclosures
		/// </summary>
		public const ushort MRyRead = 5;

		/// <summary>
		/// The x86 DLL32 location
		/// </summary>
		private const string Dll32 = "runtimes\\win-x86\\native\\Rockey4ND";

		/// <summary>
		/// The x64 DLL64 location
		/// </summary>
		private const string Dll64 = "runtimes\\win-x64\\native\\Rockey4ND";

		/// <summary>
		/// The TX/RX buffer
		/// </summary>
		private readonly byte[] MBuffer;

		/// <summary>
		/// The native handle
		/// </summary>
        private ushort _mHandle;

        /// <summary>
        /// The _m LP1
        /// </summary>
        private uint _mLp1;

        /// <summary>
        /// The _m LP2
        /// </summary>
        private uint _mLp2;

        /// <summary>
        /// The _m P1
        /// </summary>
        private ushort _mP1;

        /// <summary>
        /// The _m P2
        /// </summary>
        private ushort _mP2;

        /// <summary>
        /// The _m P3
        /// </summary>
        private ushort _mP3;

        /// <summary>
        /// The _m P4
        /// </summary>
        private ushort _mP4;

		/// <summary>
		/// Invokes the unmanaged code in 64-bit contexts
		/// </summary>
		[DllImport(Dll64, EntryPoint = "Rockey")]
		private static extern ushort Rockey64(
			ushort function,
			out ushort handle,
			out uint lp1,
			out uint lp2,
			out ushort p1,
			out ushort p2,
			out ushort p3,
			out ushort p4,
			ref byte buffer);

		/// <summary>
		/// Invokes the unmanaged code in 32-bit architectures
		/// </summary>
		[DllImport(Dll32, EntryPoint = "Rockey")]
		private static extern ushort Rockey32(
			ushort function,
			out ushort handle,
			out uint lp1,
			out uint lp2,
			out ushort p1,
			out ushort p2,
			out ushort p3,
			out ushort p4,
			ref byte buffer);

		/// <summary>
		/// Initializes a new instance of the <see cref="NativeMethods" /> class.
		/// </summary>
		public NativeMethods()
        {
	        // Initialize to an invalid handle
	        _mHandle = 0;

			// Zero buffer
	        MBuffer = new byte[1024];

			// Default ID
			DongleId = string.Empty;

	        // Clamp variables
	        Cleanup();

	        // Break apart bytes
	        byte[] idBytes = BitConverter.GetBytes(MDeveloperId);
	        // The 32-bit ID is split into two 16-bit halves, high word in P1 and low word in P2.
	        // On a little-endian machine, 0x12345678 gives P1 = 0x1234 and P2 = 0x5678.
	        P1 = (ushort)((idBytes[3] << 8) | idBytes[2]);
	        P2 = (ushort)((idBytes[1] << 8) | idBytes[0]);

	        try
	        {

		        // Execute the search
		        ReturnCode = Execute(MRyFind);

		        // DongleId is set only after a successful find. If the native DLL is missing, it
		        // stays empty.
		        if (ReturnCode == 0)
		        {
			        // Formatted as uppercase hex with no padding, so Lp1 = 0x00AB12CD gives
			        // "AB12CD".
			        DongleId = Lp1.ToString("X");

			        // Set open state
			        ReturnCode = Execute(MRyOpen);
			        // IsOpen is true only if both find and open return 0. Dispose uses it to
			        // decide whether to close.
			        IsOpen = ReturnCode == 0;
		        }
	        }
	        catch (DllNotFoundException)
	        {
				//fail silently
	        }

			// Destroy
	        Cleanup();
        }

        /// <summary>
        /// Gets the in/out return code.
        /// </summary>
        /// <value>The in/out return code.</value>
        public ushort ReturnCode { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is open.
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
        public bool IsOpen { get; }

        /// <summary>
        /// Gets the dongle identifier.
        /// </summary>
        /// <value>The dongle identifier.</value>
        public string DongleId { get; }

        /// <summary>
        /// Gets or sets a value for long parameter 1 in an operation
        /// </summary>
        /// <value>The lp1.</value>
        public uint Lp1 
        {
	        get => _mLp1;
	        set => _mLp1 = value;
        }

        /// <summary>
        /// Gets or sets a value for long parameter 2 in an operation
        /// </summary>
        /// <value>The lp2.</value>
        public uint Lp2
        {
	        get => _mLp2;
	        set => _mLp2 = value;
        }

        /// <summary>
        /// Gets or sets a value for parameter 1 in an operation
        /// </summary>
        /// <value>The p1.</value>
        public ushort P1
        {
	        get => _mP1;
	        set => _mP1 = value;
        }

        /// <summary>
        /// Gets or sets a value for parameter 2 in an operation
        /// </summary>
        /// <value>The p2.</value>
        public ushort P2
        {
	        get => _mP2;
	        set => _mP2 = value;
        }

        /// <summary>
        /// Gets or sets a value for parameter 3 in an operation
        /// </summary>
        /// <value>The p3.</value>
        public ushort P3
        {
	        get => _mP3;
	        set => _mP3 = value;
        }

        /// <summary>
        /// Gets or sets a value for parameter 4 in an operation
        /// </summary>
        /// <value>The p4.</value>
        public ushort P4
        {
	        get => _mP4;
	        set => _mP4 = value;
        }

        // ~x86 managed binary buffer
        /// <summary>
        /// Gets the buffer.
        /// </summary>
        /// <value>The buffer.</value>
        public byte[] Buffer => (byte[])MBuffer.Clone();

		/// <summary>
		/// Frees sensitive resources
		/// </summary>
		public void Dispose()
        {
			// Close the handle
			if (IsOpen)
			{
				// Close is sent only when open succeeded.
				Execute(MRyClose);
			}
        }

		/// <summary>
		/// Executes a specified operation in the driver
		/// </summary>
		/// <param name="function">The function.</param>
		/// <returns>A native <see cref="ushort"/> instance</returns>
		public ushort Execute(ushort function)
        {
			// The bitness of the process picks the matching native DLL. The other import is never
			// bound, so only the matching DLL needs to be present.
			bool is64Bit = Environment.Is64BitProcess;

	        // Place at a fixed address
			return !is64Bit
				? Rockey32(function, out _mHandle, out _mLp1, out _mLp2, out _mP1, out _mP2, out _mP3, out _mP4, ref MBuffer[0])
				: Rockey64(function, out _mHandle, out _mLp1, out _mLp2, out _mP1, out _mP2, out _mP3, out _mP4, ref MBuffer[0]);
		}

        /// <summary>
        /// Cleanups this instance
        /// </summary>
        private void Cleanup()
        {
	        // Resets all parameters and zeroes the buffer, so no values from a previous operation
	        // carry into the next one.
	        P1 = 0;
	        P2 = 0;
	        P3 = 0;
	        P4 = 0;
	        Lp1 = 0;
	        Lp2 = 0;
	        Array.Clear(MBuffer, 0, MBuffer.Length);
        }

	}
}
