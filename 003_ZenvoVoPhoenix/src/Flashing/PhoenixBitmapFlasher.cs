namespace ZenvoVo.Phoenix.Flashing
{
    using System;

    using ZenvoVo.Core;
    using ZenvoVo.Core.Flashing;
    using ZenvoVo.Core.Logging;
    using ZenvoVo.Core.Transport;

    internal class PhoenixBitmapFlasher : BasePhoenixFlasher
    {
        #region Constants and Fields

        /// <summary>The log.</summary>
        private static readonly ILog Log = LogProvider.For<PhoenixBitmapFlasher>();

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="PhoenixBitmapFlasher"/> class.</summary>
        /// <param name="monitor">The progress monitor that will be used to track progress during the flash updater process. this value may be null</param>  
        public PhoenixBitmapFlasher(IProgressMonitor monitor)
        {
            if (monitor == null)
            {
                monitor = new DevNullMonitor();
            }

            this.Monitor = monitor;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the logo index.</summary>
        /// <value>The logo index.</value>
        public int LogoIndex { get; set; }

        /// <summary>Gets or sets the height of the bitmap.</summary>
        /// <value>The height of the bitmap.</value>
        public int BitmapHeight { get; set; }

        /// <summary>Gets or sets the width of the bitmap.</summary>
        /// <value>The width of the bitmap.</value>
        public int BitmapWidth { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>Updates the specified file.</summary>
        /// <returns>The result of the operation.</returns>
        public override async System.Threading.Tasks.Task<ReturnCode> UpdateAsync()
        {
            // Runs the blocking Update on a worker thread; the override awaits it so the caller
            // gets the ReturnCode directly.
            return await System.Threading.Tasks.Task.Factory.StartNew(this.Update);
        }

        /// <summary>Updates this instance.</summary>
        /// <returns><see cref="ReturnCode.Success"/> if the flash was successful, a non-successful return code otherwise.</returns>
        public override ReturnCode Update()
        {
            Log.DebugFormat("Preparing to send Bitmap {0}, Width {1} Height {2}", this.LogoIndex, this.BitmapWidth, this.BitmapHeight);
            // A zero width or height is refused before the header is sent; negative sizes are not
            // checked here.
            if (this.BitmapHeight == 0 || this.BitmapWidth == 0)
            {
                Log.ErrorFormat("Illegal bitmap dimensions: {0}x{1}", this.BitmapWidth, this.BitmapHeight);
                return ReturnCode.IllegalImageSize;
            }

            // Only logo slots 0 to 3 are accepted; anything else is refused before a byte is sent
            // and reported with the image-size code.
            if (this.LogoIndex < 0 || this.LogoIndex > 3)
            {
                Log.ErrorFormat("Illegal bitmap index: {0}", this.LogoIndex);
                return ReturnCode.IllegalImageSize;
            }

            // Takes a fresh packet from the device for the header; each data packet below takes
            // its own, so bytes never carry over between commands.
            var packet = this.SerialDevice.PacketLanguage;

            // Header layout: 0x5D, logo index, then width and height, each as a high byte followed
            // by a low byte.
            packet.Add(new[] { (byte)0x5D });
            packet.Add(new[] { (byte)this.LogoIndex });
            packet.Add(new[] { this.BitmapWidth.WordHighByte() });
            packet.Add(new[] { this.BitmapWidth.WordLowByte() });
            packet.Add(new[] { this.BitmapHeight.WordHighByte() });
            packet.Add(new[] { this.BitmapHeight.WordLowByte() });

            var cmdResult = this.SerialDevice.SendCommand(packet);
            // Data packets are only sent after the header is acknowledged; any other reply ends
            // with ConnectionFailed and the port flag untouched.
            if (cmdResult.GetPacketType() == PacketTypes.Ack)
            {
                // Normally when sending data to a com/serial port - the device will - by means of 
                // a driver - be kept open while any ongoing transmision wishes to continue. For some reason
                // when using a RS232Serial-USB adapter the connection is closed/opened in between each packet -
                // which is a cause of a data-loss. Calling the DoNotClosePort property ensures that 
                // no unnecessary closing/opening of the device are taking place.
                this.SerialDevice.DoNotClosePort = true;
                var result = ReturnCode.Success;
                try
                {
                    var data = this.FileToFlash.GetData();

                    var count = 0;
                    // Splits the bitmap into 48-byte parts in file order; the printer receives
                    // them in the same order.
                    foreach (var part in data.Split(48))
                    {
                        var dataPacket = this.SerialDevice.PacketLanguage;
                        dataPacket.Add(new[] { (byte)0x5E });
                        dataPacket.Add(part);

                        // Bitmap file is divided by 48, with the possibility for
                        // the last part of the file not being 48.
                        if (part.Length != 48)
                        {
                            // Fill the rest of the array with padded zeroes. 
                            // Remember that - for the sake of readability - an array
                            // is fixed by default to zeroes.
                            var padding = new byte[48 - part.Length];
                            // A new byte array is zero-filled by the runtime, so this adds exactly
                            // the missing count of zero bytes.
                            dataPacket.Add(padding);
                        }

                        cmdResult = this.SerialDevice.SendCommand(dataPacket);
                        // The first packet without an Ack stops the upload; packets already sent
                        // are not resent or rolled back.
                        if (cmdResult.GetPacketType() != PacketTypes.Ack)
                        {
                            result = (ReturnCode)(-1);
                            break;
                        }

                        if (Log.IsTraceEnabled())
                        {
                            Log.TraceFormat("Sent flash packet: {0}", count);
                        }

                        // Counts only acknowledged packets, so the trace shows how far the upload
                        // got.
                        count++;
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Error transmitting bitmaps: {0}", ex.Message);
                    result = (ReturnCode)(-1);
                }
                finally
                {
                    // Restored in finally so the port goes back to normal open/close handling even
                    // when a packet fails or an exception is thrown.
                    this.SerialDevice.DoNotClosePort = false;
                }

                return result;
            }

            return ReturnCode.ConnectionFailed;
        }
        #endregion
    }
}
