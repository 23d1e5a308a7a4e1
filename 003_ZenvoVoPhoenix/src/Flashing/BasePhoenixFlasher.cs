namespace ZenvoVo.Phoenix.Flashing
{
    using ZenvoVo.Core;
    using ZenvoVo.Core.Transport;
    using ZenvoVo.IO;
    using ZenvoVo.IO.SerialDevice;

    /// <summary>BasePhoenixFlasher</summary>
    internal abstract class BasePhoenixFlasher : IFlashUpdater
    {
        /// <summary>
        /// Gets or sets the hardware model.
        /// </summary>
        /// <value>The hardware model.</value>
        public PhoenixModels HardwareModel { get; set; }

        /// <summary>
        /// Gets or sets the firmware model.
        /// </summary>
        /// <value>The firmware model.</value>
        protected PhoenixModels FirmwareModel { get; set; }

        /// <summary>Gets or sets the monitor.</summary>
        public IProgressMonitor Monitor { get; set; }

        /// <summary>Gets or sets the serial device.</summary>
        /// <value>The serial device.</value>
        /// <returns>The serial device.</returns>
        public ISerialDevice<IPacket> SerialDevice { get; set; }

        /// <summary>
        /// Gets or sets the file to flash.
        /// </summary>
        /// <value>The file to flash.</value>
        public BinaryFile FileToFlash { get; set; }

        /// <summary>
        /// Gets or sets the eeprom values.
        /// </summary>
        /// <value>The eeprom values.</value>
        public StaticEepromValues EepromValues { get; set; }

        /// <summary>Asynchronously updates firmware.</summary>
        /// <returns>A Task object containing the flash result.</returns>
        public virtual System.Threading.Tasks.Task<ReturnCode> UpdateAsync()
        {
            return System.Threading.Tasks.Task.Factory.StartNew(this.Update);
        }

        /// <summary>Updates this instance.</summary>
        /// <returns>The result of the flash operation.</returns>
        public abstract ReturnCode Update();
    }
}
