/*
 * Hosts the firmware screen. A file chosen in the drop-or-browse control goes to
 * ExecuteFlashUpdate. That method checks the file and printer and may hand off to serial number
 * entry. It then flashes while a progress dialog follows the ProgressMonitor's events. Serial
 * error suppression is turned on before the dialog opens and turned off on both the
 * incompatible-firmware exit and the normal end; a successful flash followed by a recovered
 * connection raises a reconnect request through BaseScreen.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using NLog;
using PhoenixTools.Controls;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Dongle;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Flashing;

namespace PhoenixTools.Views;

///<summary>
/// Screen for performing flash updates.
/// Interaction logic for FlashUpdateScreen.xaml
///</summary>
[SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1027:TabsMustNotBeUsed", Justification = "Custom formatting used for ease of reading.")]
public partial class FlashUpdateScreen : BaseScreen
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public FlashUpdateScreen()
    {
        InitializeComponent();
        ScreenTitle = "Firmware";
    }

    /// <summary>
    /// Returns silently, with no dialog, when the file is missing or no printer is set.
    /// </summary>
    private async void ExecuteFlashUpdate(string filePath)
    {
        var progMonitor = new ProgressMonitor();
        if(string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            Logger.Error("File seems to have disappered...? Aborting flash update");
            return;
        }

        if(MPrinter == null)
        {
            Logger.Error("Lost connection to printer");
            return;
        }
        
        //Get serial number, query it if missing
        var sn = MPrinter.LastQuerySummary.SerialNumber;
        // The cached serial number from the last query summary is used, and the printer is queried
        // only when that value is empty.
        if (string.IsNullOrEmpty(sn))
        {
            Logger.Debug("Serial number missing, querying now");
            sn = await MPrinter.GetSerialNumberAsync();
        }
        
        // The revision read here serves both the serial number support check and the FlashBlocker
        // compatibility check.
        var rv = await MPrinter.GetRevlevAsync();
        
        //Only for firmware which supports setting the serial number
        var supportsSn = PhoenixBugMap.SupportSerialNumberGetSet(rv);
        
        //If it's empty or a placeholder, show the entry window.
        //Only in factory mode so normal users don't see it
        if ((string.IsNullOrWhiteSpace(sn) || sn.Contains("000000000")) & supportsSn)
        {
            // Reached when the serial number is blank or contains a run of nine zeros, and the
            // firmware can set serial numbers.
            Logger.Info("Serial number found to be: {0}",  string.IsNullOrEmpty(sn) ? "empty" : sn);
            var accessLevel = await Authorizer.GetAccessLevel(true);
            // Only factory mode opens serial entry and returns without flashing; any other access
            // level goes on to the normal flash.
            if (accessLevel.HasFlag(ToolsModes.FactoryMode))
            {
                //Prompt the dialog for serialised factory updates
                Logger.Info("Factory mode found, starting serial number entry");
                SerialNumberEntryWindow.Show(this, MPrinter, RaiseReconnectRequest);
                return;
            }
        }

        var progress = new SafeProgressDialog
        {
            ExitButtonMessage = "Okay"
        };
        
        //On dialog closed show the exit button
        progress.OnDialogClosed += (s, e) => { progress.ShowExitButton = true; };

        // The exit button stays hidden during flashing and is shown again on every exit path
        // below.
        progress.ShowExitButton = false;
        progress.Title = "Flash Updating Please Wait...";
        progress.Message = "Do not disconnect printer...\nThis will take a few seconds...";

        //Attach flash progress events and message events
        progMonitor.OnFlashProgressUpdated += (s, e) =>
        {
            // Progress events may arrive off the UI thread, so dialog updates are sent through the
            // dispatcher.
            DoOnUIThread(() =>
            {
                progress.Progress = e.Progress;
            });
        };
        progMonitor.OnFlashMessage += (s, e) =>
        {
            Logger.Info(e.Message);
        };
        
        SuppressSerialErrors(new SerialSuppressionEvent { SuppressErrors = true });
        // The dialog task is discarded rather than awaited, so the flash continues while the
        // dialog is shown.
        _ = Window.GetWindow(this).ShowChildWindowAsync(progress, ChildWindowManager.OverlayFillBehavior.FullWindow);

        // The compatibility check runs after the dialog opens, so its "Firmware incompatible"
        // message appears inside that dialog.
        if (!FlashBlocker.CanFlash(rv, filePath))
        {
            progress.Message = $"Firmware incompatible";
            progress.ShowExitButton = true;
            SuppressSerialErrors(new SerialSuppressionEvent { SuppressErrors = false });
            return;
        }
        
        var result = await MPrinter.FlashUpdateAsync(filePath, progMonitor);

        int waitTimeOut = 15;
        // Retries only on NotConnected: the counter allows 15 more attempts (15 down to 1 pass, 0
        // fails), each followed by a 100 delay.
        while (result == ReturnCode.NotConnected && waitTimeOut-- > 0)
        {
            result = await MPrinter.FlashUpdateAsync(filePath, progMonitor);
            await Task.Delay(100);
        }

        if (result == ReturnCode.Success)
        {
            progress.Title = "Process Complete";
            //Try to recover the connection, on success signal a reconnect

            if (MPrinter != null && await MPrinter.RecoverConnectionAsync(7000) == ReturnCode.Success)
            {
                // The reconnect request is raised only when connection recovery returns Success;
                // otherwise the user is asked to cycle power.
                RaiseReconnectRequest();
                progress.Message = "Rebooting Phoenix... please wait...";
            }
            else
            {
                progress.Message = "Please cycle power on the Phoenix";
            }
        }
        else if (result == ReturnCode.NotConnected)
        {
            // Still NotConnected after all retries, so the user is told to start the printer's
            // button-held recovery by hand.
            progress.Title = "Working";
            progress.Message = "To continue with this firmware update, press and hold button 1 on right side of Phoenix then cycle power on Phoenix.";
        }
        else
        {
            progress.Title = "Error";
            // The enum name of the failing code is logged, while the user sees a generic message.
            var error = $"Failed to flash update: {result.GetEnumName()}";
            Logger.Error(error);
            progress.Message = "Failed to flash update. Cycle power and try again.";
        }
        progress.ShowExitButton = true;
        SuppressSerialErrors(new SerialSuppressionEvent { SuppressErrors = false });
    }

    private void DropOrBrowserLoaderControl_OnFileActionClicked(object sender, FileActionEventArgs e)
    {
        // The flash starts from the control's file path; the async void call is not awaited here.
        ExecuteFlashUpdate(e.FilePath);
    }

    private async void DropOrBrowserLoaderControl_OnOnLoggedMessage(object sender, FileMessageEventArgs e)
    {
        // The message is shown only when the main window is a MetroWindow; otherwise it is
        // dropped.
        if(Application.Current.MainWindow is MetroWindow w)
        {
            await DialogManager.ShowMessageAsync(w,"Important", e.Message);
        }
    }
}
