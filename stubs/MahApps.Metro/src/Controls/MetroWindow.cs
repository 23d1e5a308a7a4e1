// Stand-in for MahApps.Metro's MetroWindow (package not served by the registry here): a plain WPF
// window that the dialog extensions attach to.
using System.Windows;

namespace MahApps.Metro.Controls;

/// <summary>
/// Main window type of the program; dialogs shown with <see cref="Dialogs.DialogManager"/> are
/// owned by it.
/// </summary>
public class MetroWindow : Window
{
}
