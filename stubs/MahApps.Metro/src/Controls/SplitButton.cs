// Stand-in for MahApps.Metro's SplitButton (package not served by the registry here): a WPF combo
// box that also raises Click.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls;

/// <summary>
/// A choice list with a button action. Picking an item raises SelectionChanged as any selector
/// does; closing the list, also on the item already chosen, raises <see cref="Click"/>.
/// </summary>
public class SplitButton : ComboBox
{
    /// <summary>Identifies the <see cref="Click"/> routed event.</summary>
    public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
        nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));

    /// <summary>Raised when the user closes the list.</summary>
    public event RoutedEventHandler Click
    {
        add => AddHandler(ClickEvent, value);
        remove => RemoveHandler(ClickEvent, value);
    }

    /// <inheritdoc />
    protected override void OnDropDownClosed(EventArgs e)
    {
        base.OnDropDownClosed(e);
        RaiseEvent(new RoutedEventArgs(ClickEvent, this));
    }
}
