// Stand-in support for the MahApps.Metro package (not served by the package registry here): shows
// dialogs and child windows over an owner window on plain WPF.
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro;

/// <summary>
/// Shows a window over its owner without blocking the caller, the way the package's in-window
/// overlays behave: the returned task completes when the window closes. While a modal window is
/// open the owner takes no input.
/// </summary>
internal static class DialogHost
{
    private static readonly Dictionary<Window, int> ModalCount = new();

    /// <summary>The windows that show a child window (SimpleChildWindow's ChildWindowManager).</summary>
    internal static readonly HashSet<Window> ChildHosts = new();

    /// <summary>Shows <paramref name="dialog"/> over <paramref name="owner"/> (which may be null).</summary>
    internal static Task ShowAsync(Window owner, Window dialog, bool modal)
    {
        // In the package a child window is an overlay inside its owner, so what is shown over one
        // goes over that owner and stays when the child window closes.
        while (owner != null && ChildHosts.Contains(owner))
        {
            owner = owner.Owner;
        }

        var closed = new TaskCompletionSource<bool>();
        dialog.ShowInTaskbar = false;
        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // Owner can only be set to a window that is showing.
        if (owner != null && owner.IsVisible)
        {
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            owner = null;
        }

        if (modal && owner != null)
        {
            Block(owner, 1);
        }

        dialog.Closed += (_, _) =>
        {
            if (modal && owner != null)
            {
                Block(owner, -1);
            }

            closed.TrySetResult(true);
        };
        dialog.Show();
        return closed.Task;
    }

    private static void Block(Window owner, int change)
    {
        ModalCount.TryGetValue(owner, out var count);
        count += change;
        ModalCount[owner] = count;
        owner.IsEnabled = count <= 0;
        if (count <= 0)
        {
            ModalCount.Remove(owner);
        }
    }
}
