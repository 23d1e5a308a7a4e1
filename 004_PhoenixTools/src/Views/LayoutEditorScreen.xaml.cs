/*
 * Edits the three gaming ticket layouts (coin, note, payout) and three logo slots, and moves them
 * between the editors, configuration files and the printer. The constructor builds the editors in
 * a fixed order and then reloads the last configuration path kept in application settings.
 * `LoadConfigFromFile` fills the editors from a .phg, .g58 or .pts file. It matches tickets to
 * editors by ticket type and logos by index. `SaveCurrentConfig` writes tickets and logos to a
 * .phg JSON file in that same editor order. `ApplyOnScreenChanges` sends each ticket layout and
 * then all logos to the printer behind a progress dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using NLog;
using Newtonsoft.Json;
using PhoenixTools.Controls;
using ZenvoVo.Core;
using ZenvoVo.Phoenix;
using ZenvoVo.Phoenix.Configuration;
using ZenvoVo.Phoenix.GamingTicket;

namespace PhoenixTools.Views
{
    public partial class LayoutEditorScreen : BaseScreen, IGamingConfigHandler
    {
        /// <summary>
        /// The logger is static, so `FillLogoEditors`, a static method, can log through it.
        /// </summary>
        protected static Logger Logger = LogManager.GetCurrentClassLogger();

        public LayoutEditorScreen()
        {
            InitializeComponent();
            TicketEditors = new ObservableCollection<TicketLayoutEditorControl>();
            LogoEditors = new ObservableCollection<LogoEditorControl>();
            // Editors must exist before `LoadConfigFromFile` runs, because loading indexes
            // `LogoEditors` and looks up `TicketEditors` by type.
            FillTicketEditors(TicketEditors);
            FillLogoEditors(LogoEditors);
            ScreenTitle = "Layout";
            DataContext = this;
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LAST_CONFIG_PATH))
            {
                // The return code is ignored here, so a file that no longer loads just leaves the
                // editors at their initial state.
                LoadConfigFromFile(Properties.Settings.Default.LAST_CONFIG_PATH);
            }
        }

        public override bool ShowApplyButton => true;

        public ObservableCollection<TicketLayoutEditorControl> TicketEditors { get; set; }
        public ObservableCollection<LogoEditorControl> LogoEditors { get; set; }

        /// <summary>
        /// The progress dialog is shown without awaiting, so writes start while it is open. Ticket
        /// layouts are written one by one in editor order. The first failure stops the loop and
        /// skips the bitmap write entirely.
        /// </summary>
        public override async Task<ScreenActionResult> ApplyOnScreenChanges(PhoenixPrinter printer)
        {

            if (printer == null) return ScreenActionResult.Failure;
            ReturnCode result = ReturnCode.RETURN_CODE_FAIL;
            
            var progress = new SafeProgressDialog()
            {
                ShowExitButton = false,
                IsIndeterminate = true,
                ExitButtonMessage = "Okay",
                Title = "Saving... Please Wait...",
                Message = "Do not disconnect printer...\nThis will take a couple seconds...",
            };
            ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress);
            string statusMessage = string.Empty;
            //Send updates
            foreach (var ticketModel in TicketEditors.Select(x => x.GenerateTicketModel()).ToList())
            {
                Logger.Trace(ticketModel);
                result = await printer.WriteTicketSetupAsync(ticketModel);
                if (result != ReturnCode.SUCCESS)
                {
                    statusMessage = $"Failed to save ticket layout:\n{result.GetEnumName()}";
                    Logger.Error(statusMessage);
                    break;
                }
                Logger.Info("Saved layout {0} okay", ticketModel.TicketType.GetEnumName());
            }

            if (string.IsNullOrEmpty(statusMessage))
            {
                //Logos
                var logosToSend = LogoEditors.Select(x => x.LogoPath).ToArray();
                // All three logo paths go in a single call, in editor order (Logo 1, 2, 3), with
                // null as the first argument.
                result = await printer.WriteBitmapAsync(null, logosToSend);
                if (result != ReturnCode.SUCCESS)
                {
                    statusMessage = $"Failed to save bitmaps:\n{result.GetEnumName()}";
                    Logger.Error(statusMessage);
                }
                else
                {
                    statusMessage = "New ticket layouts are saved!\nClick Test Print to try it out."; 
                    Logger.Info(statusMessage);
                }
            }
            else
            {
                Logger.Error("Skipping bitmap save, layout save had an errpr: {0}", statusMessage);
            }

            // statusMessage also holds the success text, so the dialog always shows one message.
            progress.Message = statusMessage;
            // The indeterminate spinner turns into a finished message the user closes with the
            // exit button.
            progress.ShowExitButton = true;
            progress.IsIndeterminate = false;

            // `result` holds the code of the last write attempted: the bitmap write, or the ticket
            // write that failed.
            return result == ReturnCode.SUCCESS ? ScreenActionResult.Success : ScreenActionResult.Failure;
        }

        /// <summary>
        /// Returns `RETURN_CODE_FAIL` for a null, empty or missing path. A caught exception also
        /// gives `RETURN_CODE_FAIL`. Any ticket that matches an editor sets the result to
        /// `SUCCESS`, replacing an earlier `RETURN_CODE_FILE_ERROR` or load code. For example, a
        /// .phg file with two logos but matching tickets still returns `SUCCESS`.
        /// </summary>
        public ReturnCode LoadConfigFromFile(string path)
        {
            var result = ReturnCode.RETURN_CODE_FAIL;

            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return result;
            }

            var acceptibleExtensions = new[] {".g58", ".pts"};
            try
            {
                //Update each control to reflect logo data is present
                //Update each control with ticket data
                IList<GamingTicketModel> tickets = Enumerable.Empty<GamingTicketModel>().ToList();
                // Lowercasing lets ".PHG" or ".G58" match the same branches as lowercase names.
                var extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension.Equals(".phg"))
                {
                    var phg = PHG.Load(path);
                    tickets = phg.Tickets;
                    // Logos are copied only when the file has exactly one entry per editor
                    // (three). Tickets are still applied after a count mismatch.
                    if (phg.Logos.Count != LogoEditors.Count)
                    {
                        Logger.Error("Malformed configuration file");
                        result = ReturnCode.RETURN_CODE_FILE_ERROR;
                    }
                    else
                    {
                        for (var i = 0; i < phg.Logos.Count; i++)
                        {
                            // An empty logo entry leaves that slot's editor as it was.
                            if (string.IsNullOrEmpty(phg.Logos[i])) continue;
                            LogoEditors[i].Logo = phg.Bitmaps[i];
                            LogoEditors[i].SourceLogoPath = phg.SourceLogos[i];
                            LogoEditors[i].Commit();
                        }
                    }
                }
                else if (acceptibleExtensions.Contains(extension))
                {
                    ISettingsFile settings;
                    // Among the accepted extensions, anything other than .g58 is .pts.
                    if (!extension.Equals(".g58"))
                    {
                        settings = new PTS();
                    }
                    else
                    {
                        settings = new G58();
                    }

                    // Tickets are built only when the settings file loads with `SUCCESS`.
                    // Otherwise the load's code stays as the result.
                    result = settings.Load(path);
                    if (result == ReturnCode.SUCCESS)
                    {
                        tickets = GamingTicketBuilder.FromSettingsFile(settings);
                    }
                }

                foreach (var model in tickets)
                {
                    // Ticket types with no matching editor are skipped. If two models share a
                    // type, the later one overwrites the earlier in the same editor.
                    var editor = TicketEditors.FirstOrDefault(x => x.TicketType == model.TicketType);
                    if (editor == null) continue;
                    editor.ApplyTicketModel(model);
                    result = ReturnCode.SUCCESS;
                }

                // This line is reached for every extension, so even a file that loaded nothing
                // becomes the remembered path for the next start.
                Properties.Settings.Default.LAST_CONFIG_PATH = path;
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                Logger.Error("Failed to load config: {0}", e.Message);
                result = ReturnCode.RETURN_CODE_FAIL;
            }

            return result;
        }

        /// <summary>
        /// The existing .phg at `path` is loaded first, so fields other than tickets and logos
        /// carry over into the rewritten JSON. Any exception from loading, building or writing is
        /// logged, and `RETURN_CODE_FAIL` is returned.
        /// </summary>
        public ReturnCode SaveCurrentConfig(string path)
        {
            var result = ReturnCode.RETURN_CODE_FAIL;

            try
            {
                var unit = PHG.Load(path);
                // Tickets and logos replace those of an existing file, in editor order, which is
                // the order the loader uses to index logos.
                unit.Tickets.Clear();
                unit.SourceLogos.Clear();
                unit.Logos.Clear();
                foreach (var editor in TicketEditors)
                {
                    unit.Tickets.Add(editor.GenerateTicketModel());
                }

                foreach (var editor in LogoEditors)
                {
                    unit.SourceLogos.Add(editor.SourceLogoPath);
                    // Source paths and encoded logos are added in pairs, so index i in both lists
                    // refers to the same editor slot.
                    unit.Logos.Add(editor.Logo.AsBase64String());
                }

                var json = JsonConvert.SerializeObject(unit);
                // `WriteAllText` replaces the whole file with the serialized object.
                File.WriteAllText(path, json);
                result = ReturnCode.SUCCESS;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to save config: {0}", e.Message);
            }

            return result;
        }

        /// <summary>
        /// The order Coin, Note, Payout is fixed. Each test-print event reads `MPrinter` at click
        /// time, and the null-conditional call makes a click do nothing when no printer is set. The
        /// event argument is cast to `GamingTicketTypes` before printing.
        /// </summary>
        private void FillTicketEditors(ICollection<TicketLayoutEditorControl> tickets)
        {
            tickets.Add(new TicketLayoutEditorControl(GamingTicketTypes.Coin));
            tickets.Add(new TicketLayoutEditorControl(GamingTicketTypes.Note));
            tickets.Add(new TicketLayoutEditorControl(GamingTicketTypes.Payout));
            tickets.ToList().ForEach(x => x.OnTestPrintRequested += (o, t) => MPrinter?.TestPrintTicket((GamingTicketTypes)t));
        }

        /// <summary>
        /// Each logo editor starts from the last logo path saved in settings, with an empty second
        /// argument, a display name and its `GamingBitmaps` slot id. If a constructor throws, the
        /// editors added before it remain. A later .phg load would then see a count mismatch and
        /// report a malformed file.
        /// </summary>
        static void FillLogoEditors(ICollection<LogoEditorControl> logos)
        {
            try
            {
                logos.Add(new LogoEditorControl(Properties.Settings.Default.LAST_LOGO_1, string.Empty, "Logo 1",
                    (int) GamingBitmaps.GAMING_LOGO_1));
                logos.Add(new LogoEditorControl(Properties.Settings.Default.LAST_LOGO_2, string.Empty, "Logo 2",
                    (int) GamingBitmaps.GAMING_LOGO_2));
                logos.Add(new LogoEditorControl(Properties.Settings.Default.LAST_LOGO_3, string.Empty, "Logo 3",
                    (int) GamingBitmaps.GAMING_LOGO_3));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to fill logo editor stubs: {0}", e.Message);
            }


        }
    }
}
