namespace ZenvoVo.Phoenix.Flashing
{
    using ZenvoVo.Core;
    using ZenvoVo.Core.Flashing;
    using ZenvoVo.Core.Transport;
    using ZenvoVo.Core.Utilities;
    using ZenvoVo.IO;
    using ZenvoVo.IO.SerialDevice;

    /// <summary>
    /// Phoenix BaseStreamer
    /// </summary>
    /// <seealso cref="ZenvoVo.IO.IStreamer" />
    internal abstract class PhoenixBaseStreamer : IStreamer
    {
        #region Constants and Fields

        /// <summary>
        /// The flash delay
        /// </summary>
        protected const int FlashDelay = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoenixBaseStreamer"/> class.
        /// </summary>
        internal PhoenixBaseStreamer()
        {
            this.Monitor = new ProgressMonitor();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the firmware model.
        /// </summary>
        /// <value>The firmware model.</value>
        public PhoenixModels FirmwareModel { get; set; }

        /// <summary>Gets or sets the <see cref="IProgressMonitor"/>.</summary>
        /// <value>The monitor.</value>
        public IProgressMonitor Monitor { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>The stream flash data.</summary>
        /// <returns>The Stream flash data.</returns>
        public abstract ReturnCode StreamFlashData(LinkedArrayList packetList, ISerialDevice<IPacket> device);

        /// <summary>Parses bootloader response.</summary>
        /// <param name="result">The result.</param>
        /// <returns>BootloaderNaks.</returns>
        protected static BootloaderNaks ByteArrayToBootloaderResponse(byte[] result)
        {
            // Anything other than a single-byte reply, including null, counts as a timeout.
            if (result == null || result.Length != 1)
            {
                return BootloaderNaks.Timeout;
            }

            // The single byte is cast to BootloaderNaks without checking that it is a defined
            // value.
            return (BootloaderNaks)result[0];
        }

        /// <summary>Prints an error.</summary>
        /// <param name="debugAddress">The address under which the error occurred.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        public void PrintErrorStatus(uint debugAddress, string format, params object[] args)
        {
            this.Monitor.ReportFailure(format, args);
        }
        #endregion
    }
}
