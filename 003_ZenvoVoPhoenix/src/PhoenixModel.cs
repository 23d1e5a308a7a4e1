using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// Static rules for which models need the bootloader and which firmware workarounds apply to a
    /// file model and hardware model pair.
    /// </summary>
    public static class PhoenixModel
    {
        /// <summary>
        /// Each access builds a new read-only list, so callers cannot change the set, and every
        /// call allocates; FIRM1243_HackEnabled reads it twice per call.
        /// </summary>
        public static ReadOnlyCollection<PhoenixModels> RequiresBootloader =>
            new ReadOnlyCollection<PhoenixModels>(new List<PhoenixModels>
            {
                PhoenixModels.Bootloader,
                PhoenixModels.Universal,
                PhoenixModels.BootloaderLoader,
                PhoenixModels.WindowsUSB
            });

        /// <summary>
        /// Only a WindowsUSB target is restricted, and it accepts only a WindowsUSB image. Any
        /// other target accepts any image.
        /// </summary>
        public static bool IsCompatible(PhoenixModels target, PhoenixModels image)
        {
            // currently, Windows USB is the only thing that needs a "no hack" check
            return target != PhoenixModels.WindowsUSB || target == image;
        }

        /// <summary>
        ///     In order to support CVM7722 (Primero Printer), which is CVM7726's FW, this "hack" must be done so that
        ///     the CVM7726+ doesn't kidnap the process in the wrong place. FW1258-HVM-005.00 is likely the first FW
        ///     without this requirement, but is only applicable to Universal and WindowsUSB, which both require
        ///     bootloader, and thus is not required in this application.
        /// </summary>
        /// <param name="fileModel">Model of the model stamp in file header</param>
        /// <param name="hardwareModel">Model of the printer model stamp</param>
        /// <returns>True if CVM7726+ hack should be enables</returns>
        public static bool PHXTOOLS72_HackEnable(PhoenixModels fileModel, PhoenixModels hardwareModel) =>
            fileModel == PhoenixModels.PrimeroPrinter || hardwareModel == PhoenixModels.PrimeroPrinter;


        /// <summary>
        /// In order to support FW1243-HVM-005.00 (Pin Flashing FW), this "hack" must be done so that the newer FW
        /// doesn't kidnap the process in the wrong place. FW1243-HVM-005.05 is the first FW without this requirement,
        /// but this FW requires bootloader, and thus is not requried in this application.
        /// </summary>
        public static bool FIRM1243_HackEnabled(PhoenixModels fileModel, PhoenixModels hardwareModel) =>
            (fileModel == PhoenixModels.Pin || hardwareModel == PhoenixModels.Pin) &&
            !RequiresBootloader.Contains(fileModel) && !RequiresBootloader.Contains(hardwareModel);
    }
}
