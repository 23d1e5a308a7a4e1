// Stand-in for MahApps.Metro's TreeHelper (package not served by the registry here).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls;

/// <summary>Searches element trees.</summary>
public static class TreeHelper
{
    /// <summary>
    /// Returns every descendant of <paramref name="source"/> of type <typeparamref name="T"/>,
    /// depth first. Framework elements are walked through the logical tree, so content that has
    /// not been rendered yet (for example a tab not shown) is found too; other visuals through the
    /// visual tree.
    /// </summary>
    public static IEnumerable<T> FindChildren<T>(this DependencyObject source) where T : DependencyObject
    {
        if (source == null)
        {
            yield break;
        }

        foreach (var child in GetChildObjects(source))
        {
            if (child is T match)
            {
                yield return match;
            }

            foreach (var descendant in FindChildren<T>(child))
            {
                yield return descendant;
            }
        }
    }

    private static IEnumerable<DependencyObject> GetChildObjects(DependencyObject parent)
    {
        if (parent is FrameworkElement || parent is FrameworkContentElement)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject d)
                {
                    yield return d;
                }
            }
        }
        else if (parent is Visual)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                yield return VisualTreeHelper.GetChild(parent, i);
            }
        }
    }
}
