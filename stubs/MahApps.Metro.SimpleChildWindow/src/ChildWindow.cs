// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindow (package not served by the registry
// here): the content of a dialog that ChildWindowManager shows in its own WPF window.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow;

/// <summary>
/// Dialog content with a title. It is open from <see cref="ChildWindowManager.ShowChildWindowAsync"/>
/// until <see cref="IsOpen"/> turns false, which <see cref="Close"/> does after asking
/// <see cref="Closing"/>.
/// </summary>
public class ChildWindow : ContentControl
{
    /// <summary>Identifies <see cref="Title"/>.</summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(ChildWindow), new PropertyMetadata(string.Empty));

    /// <summary>Identifies <see cref="IsOpen"/>.</summary>
    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(ChildWindow), new PropertyMetadata(false, OnIsOpenChanged));

    /// <summary>Raised by <see cref="Close"/> and by closing the window; setting Cancel keeps it open.</summary>
    public event EventHandler<CancelEventArgs> Closing;

    /// <summary>Gets or sets the title shown above the content.</summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>Gets or sets whether the child window is showing; false closes it.</summary>
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    /// <summary>Gets or sets whether the user may close it from its title bar.</summary>
    public bool ShowCloseButton { get; set; }

    /// <summary>Gets or sets whether the owner window takes no input while it is open.</summary>
    public bool IsModal { get; set; } = true;

    /// <summary>The window showing this content, while open.</summary>
    internal Window Host { get; set; }

    /// <summary>Closes the child window unless a <see cref="Closing"/> handler cancels.</summary>
    /// <returns>Whether it closed.</returns>
    public bool Close()
    {
        var args = new CancelEventArgs();
        Closing?.Invoke(this, args);
        if (args.Cancel)
        {
            return false;
        }

        IsOpen = false;
        return true;
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var child = (ChildWindow)d;
        if (!(bool)e.NewValue && child.Host != null)
        {
            var host = child.Host;
            child.Host = null;
            host.Close();
        }
    }
}
