/*
 * Prepares the desktop application before its first window opens. The constructor fixes a per-user
 * folder under local application data. OnStartup moves old log and logo folders into that folder,
 * points the NLog "logfile" target at the resulting log folder, and refuses to start when Trace
 * logging is enabled. It then seeds sample logos into the settings and starts the auto-updater on
 * a feed chosen from the assembly name. A named mutex and event let a second launch bring the
 * first instance's window forward and then exit. Unhandled exceptions are logged as fatal and
 * shown to the user in a message box.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AutoUpdaterDotNET;
using NLog;
using NLog.Layouts;
using NLog.Targets;
using PhoenixTools.Properties;
using ZenvoVo.Core;
using ZenvoVo.IO;
using ZenvoVo.Phoenix;

namespace PhoenixTools
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// <see cref="NLog.Logger"/> instance for this application.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Single Instance

        /// <summary>
        /// Every process of the app must use these same two names to find the other instances. An
        /// instance built with different values would not detect a running one.
        /// </summary>
        private const string UniqueEventName = "{99226715-8785-4B68-B774-D219242DB696}";
        private const string UniqueMutexName = "{BB7623E8-CD26-46FE-8F89-D8D8BB940CA5}";
        private EventWaitHandle _eventWaitHandle;
        private Mutex _mutex;

        #endregion

        /// <summary>
        /// Url path to download latest release.
        /// </summary>
        public static readonly string AutoUpdateUrl = "https://updates.vendor.example/apps/PhoenixTools/autoupdater.xml";
        /// <summary>
        /// Development Url path to download latest build.
        /// </summary>
        public static readonly string devUrl = "https://updates.vendor.example/apps/PhoenixTools/develop/autoupdater.xml";

        /// <summary>
        /// The currently logged in user's application data directory, where
        /// user settings and logs are saved.
        /// </summary>
        /// <value>Directory for user data.</value>
        public static DirectoryInfo AppDataDirectory { get; private set; }

        /// <summary>
        /// Location of user logs.
        /// </summary>
        public static string PhoenixToolsDirectory { get;private set; }

        /// <summary>
        /// Location where logo images are saved locally.
        /// </summary>
        public static string PhoenixToolsLogoDirectory { get; private set; }

        /// <summary>
        /// Constructs an application instance.
        /// </summary>
        public App()
        {
            // This runs before OnStartup, so both initializers below can rely on AppDataDirectory.
            // The directory itself is not created here.
            AppDataDirectory = new DirectoryInfo(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Northwind Devices Ltd",
                "Phoenix Tools"));
        }

        /// <summary>
        /// Invoked on startup of the application.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // The handler is subscribed first, so failures in the directory and logging setup
            // below still get reported.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            
            var legacyLogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PhoenixToolsLogs");
            var legacyLogoDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Phoenix Logos");
      
            // The user data directory is set up before the logo directory because the logo folder
            // is placed under AppDataDirectory. PhoenixToolsDirectory is null when that directory
            // cannot be created.
            PhoenixToolsDirectory = InitializeUserDataDirectory(legacyLogDirectory);
            PhoenixToolsLogoDirectory = InitializeLogosDirectory(legacyLogoDirectory);

            try
            {
                // Any exception in this block is caught and logged as a corrupt configuration.
                // That includes a missing configuration and a null PhoenixToolsDirectory passed to
                // Path.Combine.
                var fileTarget = LogManager.Configuration.FindTargetByName("logfile") as FileTarget;

                if (fileTarget != null)
                {
                    fileTarget.FileName = Path.Combine(PhoenixToolsDirectory, Settings.Default.LOG_FILE);
                }
            }
            catch
            {
                Logger.Fatal("NLog.config is corrupt!");
            }

            Logger.Info("### START LOG ###");
            Logger.Info("Phoenix Tools Version: {0}",ApplicationInformation.GetApplicationVersion());
            
            // This check runs after the file target is redirected, so the fatal message lands in
            // the per-user log. The exception then leaves OnStartup before base.OnStartup is
            // called.
            if (Logger.IsTraceEnabled)
            {
                Logger.Fatal("Cannot have Trace logging enabled in release mode. Please update NLog.config.");
                throw new Exception("Cannot have Trace logging enabled in release mode. Please update NLog.config.");
            }

            // Copy Sample Logo
            CopySampleLogo(PhoenixToolsLogoDirectory);

            // This raises the Startup event, so Startup handlers run only after directories,
            // logging and logos are prepared.
            base.OnStartup(e);

            try
            {
                Logger.Info("Checking for updates...");
                // An assembly name containing "Unsigned" selects the development feed, and every
                // other name selects production. Update failures are logged by message only and do
                // not stop startup.
                if (Assembly.GetExecutingAssembly().GetName().Name.Contains("Unsigned"))
                {
                    Logger.Info("Using develop route...");
                    AutoUpdater.Start(devUrl);
                }
                else
                {
                    Logger.Info("Using production route...");
                    AutoUpdater.Start(AutoUpdateUrl);
                }
            }
            catch (Exception x)
            {
                Logger.Error(x.Message);
            }
        }

        /// <summary>
        /// Returns the log directory in one of three cases. It returns null after a message box if
        /// AppDataDirectory cannot be created. It returns AppDataDirectory when there is no legacy
        /// folder or the move succeeds. It returns the legacy folder when copying or deleting
        /// throws. File.Copy does not overwrite: if the legacy folder holds a.log and the new
        /// folder already has a.log, the copy throws. The legacy path is then used, and any files
        /// already copied stay in both places.
        /// </summary>
        private string InitializeUserDataDirectory(string legacyDirectory)
        {
            if (!Directory.Exists(AppDataDirectory.FullName))
            {
                try
                {
                    AppDataDirectory.Create();
                }
                catch
                {
                    MessageBox.Show("Failed to create user data directory. Logs will not be saved.");
                    return null;
                }
            }

            if (!Directory.Exists(legacyDirectory))
            {
                return AppDataDirectory.FullName;
            }

            try
            {
                // Move legacy logs to new logging directory.
                var logFileList = Directory.EnumerateFiles(legacyDirectory);
                foreach (var file in logFileList)
                {
                    var fileName = Path.GetFileName(file);
                    File.Copy(file, Path.Combine(AppDataDirectory.FullName, fileName));
                }

                // The legacy folder is deleted only after every copy has succeeded, so a failed
                // copy leaves it intact.
                Directory.Delete(legacyDirectory, true);

                return AppDataDirectory.FullName;
            }
            catch
            {
                return legacyDirectory;
            }
        }

        /// <summary>
        /// Uses the same copy-then-delete migration as the log folder, always rooted under
        /// AppDataDirectory. Returns the legacy folder if the new one cannot be created or
        /// migration throws.
        /// </summary>
        private string InitializeLogosDirectory(string legacyLogoDirectory)
        {
            // The path is built from AppDataDirectory even when the log initializer returned null.
            // CreateDirectory also creates any missing parent folders.
            var logoDirectory = Path.Combine(AppDataDirectory.FullName, "Phoenix Logos");

            if (!Directory.Exists(logoDirectory))
            {
                try
                {
                    Directory.CreateDirectory(logoDirectory);
                }
                catch
                {
                    return legacyLogoDirectory;
                }
            }

            if (!Directory.Exists(legacyLogoDirectory))
                return logoDirectory;

            try
            {
                // Move legacy logos to new logo directory.
                var logoFileList = Directory.EnumerateFiles(legacyLogoDirectory);
                foreach (var file in logoFileList)
                {
                    var fileName = Path.GetFileName(file);
                    File.Copy(file, Path.Combine(logoDirectory, fileName));
                }

                Directory.Delete(legacyLogoDirectory, true);

                // The stored paths point into the folder just deleted, so they are cleared.
                // CopySampleLogo then sets LOGO_ROOT to the new folder and recreates logo1 to
                // logo3. These changes are saved only by CopySampleLogo's final Save.
                Settings.Default.LOGO_ROOT = string.Empty;
                Settings.Default.LAST_LOGO_1 = string.Empty;
                Settings.Default.LAST_LOGO_2 = string.Empty;
                Settings.Default.LAST_LOGO_3 = string.Empty;

                return logoDirectory;
            }
            catch
            {
                return legacyLogoDirectory;
            }
        }

        /// <summary>
        /// Copy sample logo to the logo directory and fill in missing recent logos with it.
        /// </summary>
        private static void CopySampleLogo(string logoDirectory)
        {
            // LOGO_ROOT is set only when empty, so a root folder already stored in settings is
            // kept.
            if (string.IsNullOrEmpty(Settings.Default.LOGO_ROOT))
            {
                Settings.Default.LOGO_ROOT = logoDirectory;
            }

            var sampleLogo = PhoenixTools.Properties.Resources.sample_logo;

            try
            {
                // Copy sample logo to phoenix logo directory.
                var filePath = Path.Combine(logoDirectory, "sample_logo.bmp");
                // sample_logo.bmp is written on every startup. If this write throws, the method
                // returns before Settings.Default.Save. Setting changes made earlier in this
                // startup are then not persisted here.
                sampleLogo.Save(filePath);
                Settings.Default.SAMPLE_LOGO_PATH = filePath;
            }
            catch
            {
                Logger.Error("Failed to create sample logo, default logos will not be loaded");
                return;
            }

            // A recent-logo slot is refilled with a copy of the sample when its path is empty or
            // its file is gone. For example, if LAST_LOGO_1 names a deleted file, logo1.bmp is
            // written and stored. Slots naming existing files are left alone. Exceptions from
            // these saves are not caught here and propagate to OnStartup.
            if(string.IsNullOrEmpty(Settings.Default.LAST_LOGO_1) || !File.Exists(Settings.Default.LAST_LOGO_1))
            { 
                var fileLocation1 = Path.Combine(logoDirectory, "logo1.bmp");
                sampleLogo.Save(fileLocation1);
                Settings.Default.LAST_LOGO_1 = fileLocation1;
            }

            if (string.IsNullOrEmpty(Settings.Default.LAST_LOGO_2) || !File.Exists(Settings.Default.LAST_LOGO_2))
            {
                var fileLocation2 = Path.Combine(logoDirectory, "logo2.bmp");
                sampleLogo.Save(fileLocation2);
                Settings.Default.LAST_LOGO_2 = fileLocation2;
            }

            if (string.IsNullOrEmpty(Settings.Default.LAST_LOGO_3) || !File.Exists(Settings.Default.LAST_LOGO_3))
            {
                var fileLocation3 = Path.Combine(logoDirectory, "logo3.bmp");
                sampleLogo.Save(fileLocation3);
                Settings.Default.LAST_LOGO_3 = fileLocation3;
            }

            Settings.Default.Save();
        }

        #region Single Instance
        /// <summary>
        /// The first process to create the named mutex gets createdNew true and starts listening. A
        /// later launch sees createdNew false, signals the event and shuts itself down.
        /// </summary>
        private void AppOnStartup(object sender, StartupEventArgs e)
        {
            _mutex = new Mutex(true, UniqueMutexName, out var createdNew);
            _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, UniqueEventName);
            GC.KeepAlive(_mutex);

            if (createdNew)
            {
                // The thread is a background thread so its endless wait does not keep the process
                // alive after the last window closes. The auto-reset event wakes it once for each
                // Set.
                new Thread(() =>
                {
                    while (_eventWaitHandle.WaitOne())
                    {
                        // The waiting thread cannot touch WPF windows, so the work is posted to
                        // the UI dispatcher. The null-conditional call covers the case where no
                        // main window exists yet.
                        Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var mainWindow = (MainWindow)Current.MainWindow;
                            mainWindow?.BringToForeground();
                        }));

                    }
                })
                { IsBackground = true }.Start();

                return;
            }

            // The event is signalled before Shutdown, so the running instance is notified before
            // this one exits.
            _eventWaitHandle.Set();
            Shutdown();
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="App"/> is handling
        /// a <see cref="DispatcherUnhandledException"/> event.
        /// </summary>
        /// <value><c>true</c> if handle; otherwise, <c>false</c>.</value>
        public bool DoHandle { get; set; }

        #region Error Reporting

        /// <summary>
        /// The error is always reported, but it is marked handled only when DoHandle is true.
        /// Otherwise it keeps propagating as unhandled.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ReportError(e.Exception);
            e.Handled = DoHandle;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject need not be an Exception. In that case only a fatal log line is
            // written and no message box is shown.
            if (args.ExceptionObject is Exception ex)
            {
                ReportError(ex);
                return;
            }

            Logger.Fatal("We intercepted an exception but cannot get any information out of it.");
        }

        /// <summary>
        /// Logs the full exception with its stack, then blocks on a modal message box on whichever
        /// thread raised the event.
        /// </summary>
        private static void ReportError(Exception e)
        {
            Logger.Fatal(e, "Major failure: {0}", e.Message);
            MessageBox.Show("This application has encountered a problem and will need to close. " +
                            "Please send your log file to support@vendor.example", "Error");
        }
        #endregion
    }
}
