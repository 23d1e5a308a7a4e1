/*
 * Polls a port for a ready bootloader, building a new PhoenixBootloader every 300 ms for about ten
 * seconds.
 */
namespace ZenvoVo.Phoenix.Flashing
{
    using System;

    /// <summary>
    /// Class DefaultBootloaderProvider.
    /// </summary>
    public class DefaultBootloaderProvider : IBootloaderProvider
    {
        /// <summary>Gets the bootloader.</summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns>PhoenixBootloader.</returns>
        public PhoenixBootloader GetBootloader(string portName)
        {
            var startTime = DateTime.Now;
            var boot = new PhoenixBootloader(portName);
            do
            {
                if (boot.IsReady)
                {
                    break;
                }

                // Readiness is checked on a fresh instance each pass, about 33 tries in all.
                System.Threading.Tasks.Task.Delay(300).Wait();
                boot = new PhoenixBootloader(portName);
            }
            while ((DateTime.Now - startTime).TotalSeconds < 10);

            // The bootloader may still be not ready after the timeout, so callers must check
            // IsReady.
            return boot;
        }
    }
}
