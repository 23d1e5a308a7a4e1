// Stand-in for MahApps.Metro's DateTimePicker (package not served by the registry here): a text
// box holding a date and time, on plain WPF.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls;

/// <summary>
/// Date and time entry. Typed text is taken when the box loses focus or Enter is pressed; while the
/// user is typing, changes of <see cref="SelectedDateTime"/> from elsewhere do not overwrite the
/// text.
/// </summary>
public class DateTimePicker : UserControl
{
    /// <summary>Identifies <see cref="SelectedDateTime"/>.</summary>
    public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register(
        nameof(SelectedDateTime), typeof(DateTime?), typeof(DateTimePicker),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((DateTimePicker)d).ShowValue(false)));

    private readonly TextBox _text = new();

    /// <summary>Builds the text box.</summary>
    public DateTimePicker()
    {
        _text.LostFocus += (_, _) => TakeText();
        _text.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                TakeText();
            }
        };
        Content = _text;
    }

    /// <summary>Gets or sets the selected date and time; null when none.</summary>
    public DateTime? SelectedDateTime
    {
        get => (DateTime?)GetValue(SelectedDateTimeProperty);
        set => SetValue(SelectedDateTimeProperty, value);
    }

    private void TakeText()
    {
        if (DateTime.TryParse(_text.Text, out var value))
        {
            SelectedDateTime = value;
        }

        ShowValue(true);
    }

    private void ShowValue(bool force)
    {
        if (force || !_text.IsKeyboardFocusWithin)
        {
            _text.Text = SelectedDateTime?.ToString("G") ?? string.Empty;
        }
    }
}
