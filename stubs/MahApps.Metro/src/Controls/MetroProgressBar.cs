// Stand-in for MahApps.Metro's MetroProgressBar (package not served by the registry here).
using System.Windows.Controls;

namespace MahApps.Metro.Controls;

/// <summary>Progress bar; the plain WPF one does the whole job.</summary>
public class MetroProgressBar : ProgressBar
{
}
