/*
 * Opens a modal input child window over the parent's window for entering a printer's serial
 * number, prefilled from the printer's last query summary. PTISerialNumValidator checks the input.
 * When the user presses Save, the text goes through HexEncoderHelper.AsciiDigitHelper and is
 * written with SetSerialNumber. onComplete runs only when that call returns SUCCESS.
 */
using NLog;
using PhoenixTools.Controls;
using ZenvoVo.Core;
using ZenvoVo.Phoenix;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PhoenixTools.Views
{
    internal static class SerialNumberEntryWindow
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A null parent or printer raises ArgumentNullException; onComplete is not checked and is
        /// invoked only after a successful save.
        /// </summary>
        public static async void Show(UserControl parent, PhoenixPrinter printer, Action onComplete)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (printer == null)
            {
                throw new ArgumentNullException(nameof(printer));
            }

            await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(parent), new GeneralInputDialog
            {
                ActionText = "Save",
                WindowTitle = "Serial Number",
                LabelText = "Scan or Type Device Serial Number",
                Tip = "Last 2 digits of year, 2 digit week number, 5 digit serial number",
                IsModal = true,
                InputBoxString = printer.LastQuerySummary.SerialNumber,
                HandleActionClick = (s) =>
                    {
                        var result = printer.SetSerialNumber(HexEncoderHelper.AsciiDigitHelper(s));
                        if (result == ReturnCode.SUCCESS)
                            onComplete();
                        // The result is logged for both success and failure, after onComplete has
                        // already run on success.
                        Logger.Info("Program SN: {0} --> Result: {1}", s, result.GetEnumName());
                    },
                Rule = new PTISerialNumValidator()
            }, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }
    }
}
