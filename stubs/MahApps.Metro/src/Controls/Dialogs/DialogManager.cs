// Stand-in for MahApps.Metro's dialog API (package not served by the registry here): message,
// input and progress dialogs as small WPF windows over the MetroWindow.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs;

/// <summary>Buttons a message dialog offers.</summary>
public enum MessageDialogStyle
{
    /// <summary>One button (OK).</summary>
    Affirmative = 0,

    /// <summary>Two buttons (OK and Cancel).</summary>
    AffirmativeAndNegative = 1,
}

/// <summary>The button the user chose.</summary>
public enum MessageDialogResult
{
    /// <summary>The negative button, or the dialog was closed without a choice.</summary>
    Negative = 0,

    /// <summary>The affirmative button.</summary>
    Affirmative = 1,
}

/// <summary>Texts and styles of a dialog.</summary>
public class MetroDialogSettings
{
    /// <summary>Gets or sets the affirmative button's text.</summary>
    public string AffirmativeButtonText { get; set; } = "OK";

    /// <summary>Gets or sets the negative button's text.</summary>
    public string NegativeButtonText { get; set; } = "Cancel";

    /// <summary>Gets or sets resources merged into the dialog (styles for its text and buttons).</summary>
    public ResourceDictionary CustomResourceDictionary { get; set; }
}

/// <summary>Controls a progress dialog that is showing.</summary>
public class ProgressDialogController
{
    private readonly DialogWindow _dialog;
    private readonly Task _closed;

    internal ProgressDialogController(DialogWindow dialog, Task closed)
    {
        _dialog = dialog;
        _closed = closed;
    }

    /// <summary>Closes the dialog; the task completes once it is closed.</summary>
    public Task CloseAsync()
    {
        _dialog.UserMayClose = true;
        if (_dialog.IsVisible)
        {
            _dialog.Close();
        }

        return _closed;
    }
}

/// <summary>Shows dialogs over a <see cref="MetroWindow"/>; each task completes when its dialog closes.</summary>
public static class DialogManager
{
    /// <summary>Shows a message and returns the button chosen.</summary>
    public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
        MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
    {
        settings ??= new MetroDialogSettings();
        var result = MessageDialogResult.Negative;
        var dialog = new DialogWindow(title, message, settings, null);
        dialog.AddButton(settings.AffirmativeButtonText, () => result = MessageDialogResult.Affirmative);
        if (style == MessageDialogStyle.AffirmativeAndNegative)
        {
            dialog.AddButton(settings.NegativeButtonText, null);
        }

        await DialogHost.ShowAsync(window, dialog, true);
        return result;
    }

    /// <summary>Asks for a line of text; returns null when the user cancels.</summary>
    public static async Task<string> ShowInputAsync(this MetroWindow window, string title, string message,
        MetroDialogSettings settings = null)
    {
        settings ??= new MetroDialogSettings();
        string result = null;
        var input = new TextBox { Margin = new Thickness(0, 8, 0, 0) };
        var dialog = new DialogWindow(title, message, settings, input);
        dialog.AddButton(settings.AffirmativeButtonText, () => result = input.Text);
        dialog.AddButton(settings.NegativeButtonText, null);
        await DialogHost.ShowAsync(window, dialog, true);
        return result;
    }

    /// <summary>
    /// Shows a message with a running progress bar that only <see cref="ProgressDialogController.CloseAsync"/>
    /// closes.
    /// </summary>
    public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
        MetroDialogSettings settings = null)
    {
        var bar = new ProgressBar { IsIndeterminate = true, Height = 8, Margin = new Thickness(0, 8, 0, 0) };
        var dialog = new DialogWindow(title, message, settings ?? new MetroDialogSettings(), bar) { UserMayClose = false };
        var closed = DialogHost.ShowAsync(window, dialog, true);
        return Task.FromResult(new ProgressDialogController(dialog, closed));
    }
}

/// <summary>The window of one dialog: message, an optional extra element, and a row of buttons.</summary>
internal sealed class DialogWindow : Window
{
    private readonly StackPanel _buttons = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

    internal DialogWindow(string title, string message, MetroDialogSettings settings, UIElement extra)
    {
        Title = title;
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        WindowStyle = WindowStyle.ToolWindow;
        if (settings.CustomResourceDictionary != null)
        {
            Resources.MergedDictionaries.Add(settings.CustomResourceDictionary);
        }

        var panel = new StackPanel { Margin = new Thickness(16), MinWidth = 300 };
        panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 600 });
        if (extra != null)
        {
            panel.Children.Add(extra);
        }

        _buttons.Margin = new Thickness(0, 16, 0, 0);
        panel.Children.Add(_buttons);
        Content = panel;
        Closing += (_, e) => e.Cancel = !UserMayClose;
    }

    /// <summary>Gets or sets whether the dialog may be closed (by a button or the title bar).</summary>
    internal bool UserMayClose { get; set; } = true;

    /// <summary>Adds a button that runs <paramref name="chosen"/> and closes the dialog.</summary>
    internal void AddButton(string text, Action chosen)
    {
        var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
        button.Click += (_, _) =>
        {
            chosen?.Invoke();
            Close();
        };
        _buttons.Children.Add(button);
    }
}
