using System.Windows.Controls;

namespace PhoenixTools.Controls;

/// <summary>
/// Overlay that covers a view with a "Please wait" progress bar while it works.
/// </summary>
public partial class LookBusyControl : UserControl
{
    /// <summary>Builds the overlay.</summary>
    public LookBusyControl()
    {
        InitializeComponent();
    }
}
