/*
 * Chooses and runs a firmware update path for a Phoenix printer from its hardware model and the
 * file to flash. Update rejects Unknown and Sentry models and sends files without a PTIX
 * bootloader section through LegacyStreamer. For PTIX files it streams directly, installs the
 * bootloader first, or switches the printer into bootloader mode first, and it sends any other
 * model to BigUpgrade. BigUpgrade runs bootloader loader, bootloader, then the PTIX image in that
 * order, stopping at the first step that is not Good. The PTIX step stops SerialDevice and streams
 * through the port from BootloaderProvider.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Phoenix.Flashing;
using ZenvoVo.Phoenix.Internal;
using System;
using System.Linq;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Transport;
using ZenvoVo.Core.Utilities;
using ZenvoVo.Dongle;
using ZenvoVo.IO.SerialDevice;
using ZenvoVo.IO.UART;

namespace ZenvoVo.Phoenix.Flashing
{
    internal class PhoenixFlasher : BasePhoenixFlasher
    {
        private static readonly ILog Log = LogProvider.For<PhoenixFlasher>();

        /// <summary>
        /// The hardware model fixes which path Update takes; the provider is used only when a PTIX
        /// image is streamed.
        /// </summary>
        public PhoenixFlasher(PhoenixModels model, IBootloaderProvider bootloaderProvider) : base()
        {
            this.HardwareModel = model;
            BootloaderProvider = bootloaderProvider;
        }

        public IBootloaderProvider BootloaderProvider { get; }

        override public ReturnCode Update()
        {
            if (this.HardwareModel == PhoenixModels.Unknown)
            {
                this.Monitor.ReportFailure("Unable to talk to the printer or it is not properly responding.");
                return ReturnCode.NoResponse;
            }

            if (this.HardwareModel == PhoenixModels.Sentry)
            {
                return this.ReportIncompatible(this.HardwareModel);
            }

            // The uploaded file is not PTIX with a bootloader section
            if (FirmwareStreamGenerator.PTIXBootloaderPhoenix(FileToFlash, null) == null)
            {
                // The legacy path applies to every model not rejected above, whatever the switch
                // below would have chosen.
                return InstallLegacy(this.FileToFlash);
            }

            // Otherwise, the uploaded file is PTIX and needs to chosen correctly
            switch (this.HardwareModel)
            {
                case PhoenixModels.Bootloader:
                    Log.Info("Flashing bootloader printer with bootloader-enabled firmware.");
                    return InstallPTIX();

                case PhoenixModels.BootloaderLoader:
                    // These models get the true bootloader first and receive the PTIX image only
                    // if that step returns Good.
                    ReturnCode result = InstallBootloader();
                    if (result == ReturnCode.Good)
                    {
                        return InstallPTIX();
                    }
                    return result;

                case PhoenixModels.Universal:
                case PhoenixModels.WindowsUSB:
                case PhoenixModels.S11Pin:
                    // The mode switch returns nothing, so streaming starts whether or not the port
                    // came back.
                    EnterBootloaderMode();
                    Log.Info("Flashing bootloader printer with bootloader-enabled firmware.");
                    return InstallPTIX();
            }

            // Otherwise, the printer is legacy and needs to be moved to the bootloader
            return BigUpgrade();
        }




        /// <summary>
        /// Writes 0x32 with an empty payload, stops the device, then polls the system port list
        /// until the port name appears again or about five seconds pass. The loop polls without
        /// sleeping and ignores which way it ended.
        /// </summary>
        private void EnterBootloaderMode()
        {
            this.SerialDevice.Write((byte)0x32, new byte[] { });
            SerialDevice.Stop();

            DateTime start = DateTime.Now;
            while ((DateTime.Now - start).Seconds < 5)
            {
                var available = SerialLibrary.GetAvailablePorts();

                if (available.Contains(SerialDevice.PortName))
                {
                    break;
                }
            }
        }

        /// <summary>
        ///     Unit is not supposed to get this file, before a big upgrade to the bootloader.
        /// </summary>
        private ReturnCode ReportIncompatible(PhoenixModels model)
        {
            this.Monitor.ReportFailure(
                "The selected firmware is not compatible with your device. Please contact support@vendor.example and request the latest firmware for your model: {0}",
                model);
            return ReturnCode.Incompatible;
        }

        private ReturnCode BigUpgrade()
        {
            // A library-wide setting gates this path; when it is off nothing is sent to the
            // printer.
            if (!Library.AllowBaseToUniversalUpdates)
            {
                Log.Warn("Not allowed to flash update from base to universal firmware.");
                return ReturnCode.Incompatible;
            }

            var result = InstallBootloaderLoader();
            if (result != ReturnCode.Good)
            {
                return result;
            }

            try 
            { 
                // Only an IOException from this step is caught; it is logged, the user is told to
                // cycle power, and None is returned.
                result = InstallBootloader();
                if (result != ReturnCode.Good)
                {
                    return result;
                }
            }
            catch (System.IO.IOException ioException) 
            {
                Log.ErrorFormat("Exception Installing Bootloader: {0}", ioException);
                this.Monitor.ReportFailure("Flash update failed, cycle power and try again");
                return ReturnCode.None;
            }
            
            // The final image is built with the flasher's EepromValues, unlike the other PTIX
            // paths, which pass none.
            return InstallPTIX(this.EepromValues);
        }


        /// <summary>
        ///     Update with temporary giving a printer a bootloader so we can load the actual file
        /// </summary>
        private ReturnCode InstallBootloaderLoader()
        {
            Log.Info("Target printer does not have a bootloader. Preparing to apply bootloader...");
            Log.Info("Applying Bootloader Loader Firmware...");

            // A missing or empty embedded resource returns Incompatible before anything is sent to
            // the printer.
            byte[] resource = ResourceLoader.GetResource(ResourceLoader.PhoenixBootloaderLoader);

            if (resource == null || resource.Length == 0)
            {
                return ReturnCode.Incompatible;
            }

            var filePackets = FirmwareStreamGenerator.LegacyPhoenix(resource);
            // The permission request for this step carries the printer's own hardware model.
            var legacyStreamer = LegacyStreamer.Instance(this.Monitor, this.HardwareModel);
            var result = legacyStreamer.StreamFlashData(filePackets, this.SerialDevice);

            if (result == ReturnCode.Good)
            {
                return ReturnCode.Good;
            }

            Log.InfoFormat("Failed to flash bootloader loader: {0}", result.GetEnumName());
            this.Monitor.ReportFailure("Failed to Flash Update.");
            // Any streaming failure is logged with its specific code and then returned as None.
            return ReturnCode.None;
        }

        private ReturnCode InstallBootloader()
        {
            // apply bootloader
            Log.Info("Applying Bootloader...");
            LinkedArrayList updateData = FirmwareStreamGenerator.TrueBootloader();
            var legacyStreamer = LegacyStreamer.Instance(this.Monitor, PhoenixModels.Bootloader);
            // The instance is created for Bootloader, but this overwrite means the permission
            // request sends the BootloaderLoader model.
            legacyStreamer.FirmwareModel = PhoenixModels.BootloaderLoader;

            var result = legacyStreamer.StreamFlashData(updateData, this.SerialDevice);

            if (result != ReturnCode.Good)
            {
                Log.InfoFormat("Failed to flash bootloader loader: {0}", result.GetEnumName());
                this.Monitor.ReportFailure("Failed to update bootloader.");
                return ReturnCode.None;
            }

            // After a good stream, a packet of the device's own type carrying 0x7F, 0x34 is
            // written without waiting for a reply.
            var response = this.SerialDevice.PacketLanguage;
            response.Add(new byte[] { 0x7F, 0x34 });
            this.SerialDevice.Write(response);

            Log.Info("IVT Moved!");

            return ReturnCode.Good;
        }

        private ReturnCode InstallPTIX(StaticEepromValues? eepromValues = null)
        {
            var fileParts = FirmwareStreamGenerator.PTIXBootloaderPhoenix(FileToFlash, eepromValues);

            // A null result means the file has no PTIX bootloader section, so nothing is sent.
            if (fileParts == null)
            {
                return ReturnCode.Incompatible;
            }

            Log.Info("Applying new firmware...");

            // install firmware
            var ptixStreamer = new PTIXStreamer(this.Monitor);

            // The normal serial device is stopped before the bootloader connection is opened on
            // the same port name.
            this.SerialDevice.Stop();
            
            var bootLoader = this.BootloaderProvider.GetBootloader(this.SerialDevice.PortName);

            ISerialDevice<IPacket> device = bootLoader.SerialDevice;

            // Readiness is only logged; streaming proceeds whether or not the bootloader is ready.
            Log.Info("Bootloader connection state is: {0}", bootLoader.IsReady ? "Ready" : "Not Ready");

            var result = ptixStreamer.StreamFlashData(fileParts, device);
            
            return result;
        }


        private ReturnCode InstallLegacy(BinaryFile firmware)
        {
            Log.Info("Flashing legacy printer with legacy firmware");
            
            var filePackets = FirmwareStreamGenerator.LegacyPhoenix(firmware);

            // The model given here is replaced in both branches below.
            var legacyStreamer = LegacyStreamer.Instance(this.Monitor, this.FirmwareModel);

            var result = Authorizer.GetAccessLevel();
            // In developer mode the printer's own model is sent, so the permission request matches
            // it; otherwise the model comes from the file's last two bytes.
            if (result.Result.HasFlag(ToolsModes.DeveloperMode))
            {
                Log.Info("User is authorized to override firmware update");
                // every thing good allow old firmware to be uploaded
                legacyStreamer.FirmwareModel = this.HardwareModel;
            }
            else
            {
                legacyStreamer.FirmwareModel = ExtractLegacyFirmwareType(firmware);
            }

            // Either of two model-pair checks can still replace the model taken from the file with
            // the printer's model before the Unknown test.
            if (PhoenixModel.PHXTOOLS72_HackEnable(legacyStreamer.FirmwareModel, this.HardwareModel))
            {
                Log.InfoFormat("Allowing flash update {0} firmware on to {1}", legacyStreamer.FirmwareModel, this.HardwareModel);
                legacyStreamer.FirmwareModel = this.HardwareModel;
            }

            if (PhoenixModel.FIRM1243_HackEnabled(legacyStreamer.FirmwareModel, this.HardwareModel))
            {
                Log.InfoFormat("Allowing flash update {0} firmware on to {1}", legacyStreamer.FirmwareModel, this.HardwareModel);
                legacyStreamer.FirmwareModel = this.HardwareModel;
            }

            // An unreadable model trailer stops the update here, before the port is used.
            if (legacyStreamer.FirmwareModel == PhoenixModels.Unknown)
            {
                return ReturnCode.Incompatible;
            }

            return legacyStreamer.StreamFlashData(filePackets, this.SerialDevice);
        }



        /// <summary>
        ///     this parses the firmware for the model information
        /// </summary>
        private static PhoenixModels ExtractLegacyFirmwareType(BinaryFile firmware)
        {
            byte[] fwBytes = firmware.GetData();
            if (fwBytes == null || fwBytes.Length < 2)
            {
                return PhoenixModels.Unknown;
            }

            
            byte[] modelBytes = new byte[2];
            // The final two bytes must be equal, and only the low four bits are kept: for example,
            // trailing bytes 0x23 0x23 give model value 3, while 0x23 0x24 give Unknown.
            Array.Copy(fwBytes, fwBytes.Length - 2, modelBytes, 0, 2);

            if (modelBytes[0] != modelBytes[1])
            {
                return PhoenixModels.Unknown;
            }

            return (PhoenixModels)(modelBytes[0] & 0x0F);
        }
    }
}
