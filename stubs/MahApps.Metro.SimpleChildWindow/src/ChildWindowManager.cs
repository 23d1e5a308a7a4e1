// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindowManager (package not served by the
// registry here): shows a ChildWindow in a WPF window over its owner.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MahApps.Metro.SimpleChildWindow;

/// <summary>Shows child windows.</summary>
public static class ChildWindowManager
{
    /// <summary>How much of the owner a child window covers.</summary>
    public enum OverlayFillBehavior
    {
        /// <summary>Sized to its content.</summary>
        WindowContent,

        /// <summary>As large as the owner window.</summary>
        FullWindow,
    }

    /// <summary>
    /// Shows <paramref name="dialog"/> over <paramref name="window"/> (over its owner when it is a
    /// child window's host) without blocking the caller; while it is open (and modal) the owner
    /// takes no input. The task completes when it closes.
    /// </summary>
    public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog,
        OverlayFillBehavior overlayFillBehavior = OverlayFillBehavior.WindowContent)
    {
        var panel = new DockPanel();
        var host = new Window
        {
            Content = panel,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            WindowStyle = dialog.ShowCloseButton ? WindowStyle.ToolWindow : WindowStyle.None,
            BorderThickness = new Thickness(1),
            BorderBrush = SystemColors.ActiveBorderBrush,
        };
        host.SetBinding(Window.TitleProperty, new Binding(nameof(ChildWindow.Title)) { Source = dialog });
        if (!dialog.ShowCloseButton)
        {
            // Without a title bar the title is shown above the content.
            var title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(8) };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(ChildWindow.Title)) { Source = dialog });
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(title);
        }

        panel.Children.Add(dialog);
        if (overlayFillBehavior == OverlayFillBehavior.FullWindow && window != null)
        {
            host.SizeToContent = SizeToContent.Manual;
            host.Width = window.ActualWidth;
            host.Height = window.ActualHeight;
        }

        // Closing by the user (title bar, Alt+F4) is allowed only with a close button, and asks the
        // child first; closing through IsOpen has already done so and cleared Host. An owner that
        // closes takes the window with it regardless.
        host.Closing += (_, e) =>
        {
            if (dialog.Host == null)
            {
                return;
            }

            dialog.Host = null;
            if (!dialog.ShowCloseButton || !dialog.Close())
            {
                dialog.Host = host;
                e.Cancel = true;
            }
        };
        host.Closed += (_, _) =>
        {
            DialogHost.ChildHosts.Remove(host);
            dialog.Host = null;
            dialog.IsOpen = false;
            panel.Children.Clear();
        };

        dialog.Host = host;
        dialog.IsOpen = true;
        DialogHost.ChildHosts.Add(host);
        return DialogHost.ShowAsync(window, host, dialog.IsModal);
    }
}
