/*
 * Drives a Phoenix printer while it runs its bootloader, reusing PhoenixPrinter's members over a
 * bootloader-packet device at 19200 baud. The bootloader commands (revision, checksum, boot the
 * application) are single SendCommand calls whose two-byte replies are read big-endian. Flashing
 * hands the device and this printer to a PhoenixFlasher and blocks until it finishes, holding
 * IsLocked meanwhile.
 */
using System;
using System.Text;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Transport;
using ZenvoVo.IO;
using ZenvoVo.IO.SerialDevice;
using ZenvoVo.Imaging;
using System.IO;
using ZenvoVo.Phoenix.Flashing;
using ZenvoVo.Phoenix.Internal;

namespace ZenvoVo.Phoenix
{
    public class PhoenixBootloader : PhoenixPrinter, IBootloaderProvider
    {
        private static readonly ILog Log = LogProvider.For<PhoenixPrinter>();

        public PhoenixBootloader(string serialPort) : base(serialPort, 19200)
        {
            // An empty port name skips the swap and keeps the device the base constructor set up.
            if (string.IsNullOrEmpty(serialPort))
            {
                return;
            }
            // The base device is stopped before its replacement, which reuses its port name, is
            // started.
            SerialDevice.Stop();
            SerialDevice = new PTILegacyDevice<PhoenixBootloaderPacket>(MakeBuilder(SerialDevice.PortName, 19200)) { DoNotClosePort = true};
            SerialDevice.Start();
        }

        public bool IsReady => SerialDevice?.IsConnected ?? false;

        #region C500 Implementation
        public override FirmwareInformation ReadFirmwareInfo()
        {
            // Only the revision is read from the device; the error, switch and register fields are
            // reset to None, the serial number to empty, and the model fixed to Bootloader.
            LastQuerySummary.DipSwitchState = DipSwitches.None;
            LastQuerySummary.NonFatalErrors = NonFatalErrors.None;
            LastQuerySummary.FatalErrors = FatalErrors.None;
            LastQuerySummary.EscPosReg = ControlReg.None;
            LastQuerySummary.BuildErrorString();
            LastQuerySummary.RevLev = GetRevlev();
            LastQuerySummary.SerialNumber = string.Empty;
            LastQuerySummary.Model = PhoenixModels.Bootloader;

            // Temporary until actual model determination exists in the bootloader.
            LastQuerySummary.Summary = $"Phoenix {LastQuerySummary.Model.GetEnumName()} {LastQuerySummary.RevLev}";

            return LastQuerySummary;
        }

        public override Revlev GetRevlev()
        {
            var packet = SerialDevice.SendCommand(0x15);
            var revlev = 0;
            // A reply whose count is not 2 is logged and gives Revlev(0, 0); otherwise e.g. bytes
            // 0x01 0x02 give 258.
            if (packet.Count != 2)
            {
                Log.InfoFormat("Failed to query bootloader revlev: {0}", packet.GetPacketType().GetEnumName());
            }
            else
            {
                revlev = packet.GetBytes().BigEndianToInt();
            }

            return new Revlev(revlev, 0);
        }
        #endregion

        #region Bootloader Functions
        public void BootApp()
        {
            SerialDevice.SendCommand(0x65);
        }

        public uint GetChecksum()
        {
            var data = SerialDevice.SendCommand(0x85);
            // Returns 0 when the reply does not have count 2.
            if (data.Count == 2)
            {
                return data.GetBytes().BigEndianToUint();
            }
            return 0;
        }
        #endregion

        public override ReturnCode FlashUpdate(string path, IProgressMonitor reporter)
        {
            // A missing file returns FileNotFound without touching the device; otherwise the whole
            // file is flashed with an empty firmware name.
            if (!File.Exists(path))
            {
                return ReturnCode.FileNotFound;
            }

            var file = BinaryFile.From(path);
            return FlashUpdate(file.GetData(), string.Empty, reporter);
        }

        public override ReturnCode FlashUpdate(byte[] bytes, string firmwareName, IProgressMonitor reporter)
        {
            // PhoenixFlasher is given Bootloader instead of Unknown.
            if (LastQuerySummary.Model == PhoenixModels.Unknown)
            {
                LastQuerySummary.Model = PhoenixModels.Bootloader;
            }

            try
            {
                IsLocked = true;
                var flasher = new PhoenixFlasher(LastQuerySummary.Model, this)
                {
                    SerialDevice = SerialDevice,
                    Monitor = reporter,
                    FileToFlash = BinaryFile.From(bytes)
                };

                // Blocks on the async update; an exception is logged as fatal and mapped to
                // ReturnCode.Error, and finally clears IsLocked on every path.
                return flasher.UpdateAsync().Result;
            }
            catch (Exception ex)
            {
                Log.FatalFormat("Failed to complete flash update: {0}", ex.Message);
                return ReturnCode.Error;
            }
            finally
            {
                IsLocked = false;
            }
        }

        // Update provider interface

        public PhoenixBootloader GetBootloader(string portName)
        {
            // Returns this instance, whatever port name is passed.
            return this;
        }
    }
}
