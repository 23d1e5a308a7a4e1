// Stand-in for MahApps.Metro's NumericUpDown (package not served by the registry here): a text box
// with up/down buttons on plain WPF.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls;

/// <summary>
/// Numeric entry whose <see cref="Value"/> is kept between <see cref="Minimum"/> and
/// <see cref="Maximum"/>. Typed text is taken when the box loses focus or Enter is pressed.
/// </summary>
public class NumericUpDown : UserControl
{
    /// <summary>Identifies <see cref="Value"/>.</summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double?), typeof(NumericUpDown),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((NumericUpDown)d).ShowValue(), CoerceValue));

    /// <summary>Identifies <see cref="Minimum"/>.</summary>
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(NumericUpDown),
        new PropertyMetadata(double.MinValue, (d, _) => d.CoerceValue(ValueProperty)));

    /// <summary>Identifies <see cref="Maximum"/>.</summary>
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(NumericUpDown),
        new PropertyMetadata(double.MaxValue, (d, _) => d.CoerceValue(ValueProperty)));

    private readonly TextBox _text = new() { VerticalContentAlignment = VerticalAlignment.Center };

    /// <summary>Builds the text box and the two step buttons.</summary>
    public NumericUpDown()
    {
        var up = new RepeatButton { Content = "+", Width = 22 };
        var down = new RepeatButton { Content = "-", Width = 22 };
        up.Click += (_, _) => Value = (Value ?? 0) + 1;
        down.Click += (_, _) => Value = (Value ?? 0) - 1;
        _text.LostFocus += (_, _) => TakeText();
        _text.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                TakeText();
            }
        };

        var panel = new DockPanel();
        DockPanel.SetDock(up, Dock.Right);
        DockPanel.SetDock(down, Dock.Right);
        panel.Children.Add(up);
        panel.Children.Add(down);
        panel.Children.Add(_text);
        Content = panel;
    }

    /// <summary>Gets or sets the value; null when the box is empty.</summary>
    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>Gets or sets the smallest value allowed.</summary>
    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    /// <summary>Gets or sets the largest value allowed.</summary>
    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    private static object CoerceValue(DependencyObject d, object value)
    {
        var control = (NumericUpDown)d;
        if (value is not double v)
        {
            return value;
        }

        return v < control.Minimum ? control.Minimum : v > control.Maximum ? control.Maximum : v;
    }

    private void TakeText()
    {
        if (string.IsNullOrWhiteSpace(_text.Text))
        {
            Value = null;
        }
        else if (double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var v))
        {
            Value = v;
        }

        // Shows the value actually kept (clamped, or the old one after unreadable text).
        ShowValue();
    }

    private void ShowValue()
    {
        _text.Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
