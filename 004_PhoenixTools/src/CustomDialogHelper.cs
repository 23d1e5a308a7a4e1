using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace PhoenixTools
{
    /// <summary>
    /// Shows MahApps dialogs over one parent window with the custom dialog style.
    /// </summary>
    internal sealed class CustomDialogHelper
    {
        public CustomDialogHelper(MetroWindow parent)
        {
            Parent = parent;
            // Every dialog uses these settings unless Settings is replaced; the pack URI must
            // resolve inside the PhoenixTools assembly.
            Settings = new MetroDialogSettings()
            {
                CustomResourceDictionary = new ResourceDictionary() { Source = new Uri("pack://application:,,,/PhoenixTools;component/Themes/CustomDialog.xaml") }
            };
        }

        private MetroWindow Parent { get; }

        /// <summary>Shows the message asynchronously.</summary>
        /// <param name="style">The dialog.</param>
        /// <param name="title">The title.</param>
        /// <param name="fmt">The message to display.</param>
        /// <param name="args">The arguments.</param>
        public async Task<MessageDialogResult> ShowMessageAsync(MessageDialogStyle style, string title, string fmt, params object[] args)
        {
            // Without a parent nothing is shown and Affirmative is returned. fmt is not formatted
            // here, so format errors only surface when a parent exists.
            if (Parent == null)
            {
                return MessageDialogResult.Affirmative;
            }
            return await DialogManager.ShowMessageAsync(Parent, title, string.Format(fmt, args), style, Settings);
        }

        /// <summary>Shows the input asynchronously.</summary>
        /// <param name="title">The title.</param>
        /// <param name="fmt">The message to display.</param>
        /// <param name="args">The arguments.</param>
        public async Task<string> ShowInputAsync(string title, string fmt, params object[] args)
        {
            // Without a parent the result is an empty string rather than null.
            if (Parent == null)
            {
                return string.Empty;
            }
            return await DialogManager.ShowInputAsync(Parent, title, string.Format(fmt, args), Settings);
        }

        /// <summary>Gets or sets the settings.</summary>
        /// <value>The settings.</value>
        public MetroDialogSettings Settings { get; set; }
    }
}
