/*
 * Shows the connected printer's status on the home screen. The XAML binds to this control itself,
 * through `DataContext = this`, to read `ImageUri`, `ErrorCodes` and `Dipswitches`. `Refresh` is
 * the only method that updates them. With no printer it only switches back to the wireframe
 * picture. With a printer it shows the full picture, reads the firmware info and then rebuilds the
 * error list and the dip-switch rows from that read. The button handler opens a product web page
 * in the default browser and logs any failure.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Phoenix;

namespace PhoenixTools.Views
{
    public partial class HomeScreen : BaseScreen
    {
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The image is a dependency property so that bindings update when `Refresh` swaps it. It
        /// is registered without metadata, so it stays null until the constructor sets the
        /// wireframe.
        /// </summary>
        public static readonly DependencyProperty ImageUriProperty =
        DependencyProperty.Register("ImageUri", typeof(string), typeof(HomeScreen));

        private const string PhoenixWireFrame = "pack://application:,,,/Resources/phoenix_wire.png";
        private const string PhoenixFullFrame = "pack://application:,,,/Resources/phoenix_full.png";

        public string SentryImageUri { get; } = "pack://application:,,,/Resources/sentry-security-module.png";

        /// <summary>
        /// Holds one dip-switch row, and `ToString` gives text such as "Name: On" or "Name: Off".
        /// </summary>
        public class DipState
        {
            public string Name { get; set; }
            public bool IsOn { get; set; }

            public override string ToString()
            {
                return $"{Name}: {(IsOn ? "On" : "Off")}";
            }
        }

        /// <summary>
        /// The collections are created before `DataContext` is set, so bindings never see null
        /// lists. The screen starts with the wireframe picture, as if no printer were connected.
        /// </summary>
        public HomeScreen()
        {
            InitializeComponent();

            ErrorCodes = new ObservableCollection<string>();
            Dipswitches = new ObservableCollection<DipState>();

            DataContext = this;
            ImageUri = PhoenixWireFrame;
            ScreenTitle = "Home";

        }

        public override bool ShowRefreshButton => true;

        public ObservableCollection<string> ErrorCodes { get; set; }

        public ObservableCollection<DipState> Dipswitches { get; set; }

        public string ImageUri {
            get { return (string)GetValue(ImageUriProperty); }
            set { SetValue(ImageUriProperty, value); }
        }

        /// <summary>
        /// When `printer` is null, neither list is cleared, so rows from an earlier refresh stay on
        /// screen next to the wireframe picture.
        /// </summary>
        public override async Task<ScreenActionResult> Refresh(PhoenixPrinter printer)
        {
            if (printer == null)
            {
                ImageUri = PhoenixWireFrame;
                return await Task.Factory.StartNew(() => ScreenActionResult.NoAction);
            }

            ImageUri = PhoenixFullFrame;

            // The error list is cleared before the firmware read is awaited, so if that read
            // throws, the list stays empty rather than showing stale entries.
            ErrorCodes.Clear();
            var model = await printer.ReadFirmwareInfoAsync();
            
            // "Fully Operational" appears only when both fatal and non-fatal flags are None.
            // Otherwise each ErrorList entry gets its own line.
            if (model.FatalErrors == FatalErrors.None && model.NonFatalErrors == NonFatalErrors.None) ErrorCodes.Add("Fully Operational");
            else
            {
                foreach (string s in model.ErrorList)
                {
                    ErrorCodes.Add(s);
                }
            }

            // The calibration check runs only when `PhoenixBugMap.SupportCalCheck` accepts the
            // printer's revision. Its message is appended after the firmware entries, so it can
            // follow "Fully Operational".
            if (PhoenixBugMap.SupportCalCheck(await printer.GetRevlevAsync()))
            {
                if (await printer.GetPrinterCalibratedAsync() == ReturnCode.RETURN_CODE_CALIBRATION_ERROR)
                {
                    ErrorCodes.Add("Printer is not calibrated");
                }
            }

            Dipswitches.Clear();
            // Every member except None becomes a row. HasFlag reports On only when all of a
            // member's bits are set in the switch state.
            foreach (var dipSwitch in Enum.GetValues(typeof(DipSwitches)).Cast<DipSwitches>().ToList().Where(x => x != DipSwitches.None))
            {
                Dipswitches.Add(new DipState()
                {
                    Name = dipSwitch.GetEnumName(),
                    IsOn = model.DipSwitchState.HasFlag(dipSwitch),
                });
            }
            
            // The result value is wrapped in a task started with `Task.Factory.StartNew` and then
            // awaited.
            return await Task.Factory.StartNew(() => ScreenActionResult.Success);
        }

        /// <summary>
        /// `Process.Start` with a web address hands it to the system's default handler. An
        /// exception is logged and not rethrown, so a failed launch leaves the screen unchanged.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://vendor.example/products/sentry-security-module");
            }
            catch (Exception a)
            {
                logger.Error(a, "Exception thrown attempting to open Sentry web page.");
            }
        }
    }
}
