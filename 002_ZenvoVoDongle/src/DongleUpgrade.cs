using System;
using System.Diagnostics;
using System.IO;
using ZenvoVo.Dongle.Internal;

namespace ZenvoVo.Dongle
{
    /// <summary>
    /// Upgrades the legacy Dongle driver to USBKey
    /// </summary>
    public static class DongleUpgrade
    {
        /// <summary>
        /// Attempt to upgrade the Dongle drivers
        /// </summary>
        /// <returns></returns>
        public static bool TryUpgrade()
        {
            // The random file name lets CreateNew below succeed. CreateNew throws if the file
            // already exists, and that is not caught.
            string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetRandomFileName() + ".exe");

            // Clone the embedded binary
            using (FileStream fs = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write))
            {
                byte[] bytes = ResourceLoader.GetResource(ResourceLoader.SvcCvt);
                if (bytes == null || bytes.Length == 0)
                {
                    return false;
                }

                // The using block must close the file before it is executed, or the start would
                // find it still open for writing.
                fs.Write(bytes, 0, bytes.Length);
            }

            // If we get here, we have a binary to execute
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            bool success = false;

            try
            {
                // Fork the upgrade process
                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return false;
                    }

                    // Wait up to 60 seconds for the process to complete
                    process.WaitForExit(60000);

                    // Check for a 0 exit code
                    success = process.HasExited && process.ExitCode == 0;
                }

                // Clean up the temporary path
                File.Delete(tempPath);
            }
            catch (Exception)
            {
                // Any failure to start, wait or delete makes the result false.
                success = false;
            }

            return success;
        }
    }
}
