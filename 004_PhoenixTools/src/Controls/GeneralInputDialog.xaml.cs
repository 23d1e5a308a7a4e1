using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace PhoenixTools.Controls;

/// <summary>
/// Asks for one line of text, checks it with <see cref="Rule"/> and hands it to
/// <see cref="HandleActionClick"/> when the action button is clicked.
/// </summary>
public partial class GeneralInputDialog : ChildWindow
{
    /// <summary>Builds the dialog.</summary>
    public GeneralInputDialog()
    {
        InitializeComponent();
    }

    /// <summary>Gets or sets the text of the action button.</summary>
    public string ActionText
    {
        get => ActionButton.Content as string;
        set => ActionButton.Content = value;
    }

    /// <summary>Gets or sets the dialog's title.</summary>
    public string WindowTitle
    {
        get => Title;
        set => Title = value;
    }

    /// <summary>Gets or sets the label above the input box.</summary>
    public string LabelText
    {
        get => LabelBlock.Text;
        set => LabelBlock.Text = value;
    }

    /// <summary>Gets or sets the hint below the input box.</summary>
    public string Tip
    {
        get => TipText.Text;
        set => TipText.Text = value;
    }

    /// <summary>Gets or sets the text in the input box.</summary>
    public string InputBoxString
    {
        get => InputBox.Text;
        set => InputBox.Text = value;
    }

    /// <summary>Gets or sets what the action button does with the text.</summary>
    public Action<string> HandleActionClick { get; set; }

    /// <summary>Gets or sets the rule the text must pass before it is handed on; none when null.</summary>
    public ValidationRule Rule { get; set; }

    private void Action_Click(object sender, RoutedEventArgs e)
    {
        var check = Rule?.Validate(InputBox.Text, CultureInfo.CurrentCulture) ?? ValidationResult.ValidResult;
        if (!check.IsValid)
        {
            ErrorText.Text = check.ErrorContent as string;
            return;
        }

        HandleActionClick?.Invoke(InputBox.Text);
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
