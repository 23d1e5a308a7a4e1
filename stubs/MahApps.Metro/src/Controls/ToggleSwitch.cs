// Stand-in for MahApps.Metro's ToggleSwitch (package not served by the registry here): a WPF
// ToggleButton, so searches for ToggleButton children find it, with IsOn and Toggled.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls;

/// <summary>
/// On/off switch. <see cref="IsOn"/> is the button's checked state; every change raises
/// <see cref="Toggled"/>.
/// </summary>
public class ToggleSwitch : ToggleButton
{
    /// <summary>Identifies the <see cref="Toggled"/> routed event.</summary>
    public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent(
        nameof(Toggled), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleSwitch));

    /// <summary>Creates a switch that is off.</summary>
    public ToggleSwitch()
    {
        Content = "Off";
        MinWidth = 50;
    }

    /// <summary>Raised whenever the switch changes between on and off.</summary>
    public event RoutedEventHandler Toggled
    {
        add => AddHandler(ToggledEvent, value);
        remove => RemoveHandler(ToggledEvent, value);
    }

    /// <summary>Gets or sets whether the switch is on.</summary>
    public bool IsOn
    {
        get => IsChecked == true;
        set => IsChecked = value;
    }

    /// <inheritdoc />
    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        Content = "On";
        RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
    }

    /// <inheritdoc />
    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);
        Content = "Off";
        RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
    }
}
