/*
 * Shows whether the Agm4010 serial driver is installed and offers buttons to open Device Manager
 * or install the driver. The constructor queries the driver on a background task, then posts the
 * result to the UI thread, which appends it to the status text and hides the progress indicator.
 */
using MahApps.Metro.SimpleChildWindow;
using NLog;
using ZenvoVo.Drivers;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PhoenixTools.Controls
{
    /// <summary>
    /// Interaction logic for DriverHelperControl.xaml
    /// </summary>
    public partial class DriverHelperControl : ChildWindow
    {
        /// <summary>
        ///    Reference to logging mechanism
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public DriverHelperControl()
        {
            InitializeComponent();

            // The query runs off the UI thread so the window can open without waiting for it.
            Task.Factory.StartNew(() =>
            {
                // If the query throws, this stays false and the window shows "Not Found".
                bool installed = false;
                try
                {
                    installed = Utils.GetDriverInstaller(DriverType.Agm4010).IsInstalled();
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to query driver status: {0}", e.Message);
                }

                // Controls may only be changed on the UI thread, so the update goes through the
                // Dispatcher.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Logger.Info("Serial driver for Phoenix is installed: {0}", installed);

                    string status;
                    if (installed) status = "Installed";
                    else status = "Not Found";
                    // The result goes on a new line, keeping the existing label text.
                    txtDriverStatus.Text += "\n" + status;
                    progressDriverCheck.Visibility = Visibility.Hidden;
                }));
            });
            
        }

        private void btnDevmgr_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A launch failure is only logged.
                Process.Start("devmgmt.msc");
            }
            catch (Exception ex)
            {
               
                Logger.Error("Failed to launch device manager: {0}", ex.Message);
            }
        }

        private void btn_install_driver(object sender, RoutedEventArgs e)
        {
            try
            {
                Utils.GetDriverInstaller(DriverType.Agm4010).TryInstall();
                // This is logged whenever TryInstall returns without throwing.
                Logger.Info("Serial driver for Phoenix installed successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to install serial driver: {0}", ex.Message);
            }
        }
    }
}
