// Stand-in for the AutoUpdater.NET package (not served by the package registry here): reads the
// update feed, compares versions and offers the download, on plain .NET and WPF.
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET;

/// <summary>Outcome of an update check.</summary>
public class UpdateInfoEventArgs : EventArgs
{
    /// <summary>Gets whether the feed names a version newer than the installed one.</summary>
    public bool IsUpdateAvailable { get; internal set; }

    /// <summary>Gets the latest version the feed names.</summary>
    public string CurrentVersion { get; internal set; }

    /// <summary>Gets the version of the running program.</summary>
    public Version InstalledVersion { get; internal set; }

    /// <summary>Gets the download address the feed names.</summary>
    public string DownloadURL { get; internal set; }
}

/// <summary>
/// Checks an update feed: an XML document whose root <c>item</c> holds <c>version</c> and
/// <c>url</c>.
/// </summary>
public static class AutoUpdater
{
    private static string _skippedVersion;

    /// <summary>Handles the outcome of a check; receives null when the feed could not be read.</summary>
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    /// <summary>
    /// Raised on the caller's thread when a check ends. Without a handler an available update is
    /// offered with <see cref="ShowUpdateForm"/> and a failed check is dropped.
    /// </summary>
    public static event CheckForUpdateEventHandler CheckForUpdateEvent;

    /// <summary>Gets or sets whether the update must be installed (no way to decline it).</summary>
    public static bool Mandatory { get; set; }

    /// <summary>Gets or sets whether declining an update skips that version in later checks.</summary>
    public static bool ShowSkipButton { get; set; }

    /// <summary>
    /// Starts a check in the background: downloads the feed at <paramref name="appCast"/> and
    /// compares its version with <paramref name="myAssembly"/>'s (the entry assembly when null).
    /// </summary>
    public static void Start(string appCast, Assembly myAssembly = null)
    {
        var feedUri = new Uri(appCast);
        var installed = (myAssembly ?? Assembly.GetEntryAssembly()).GetName().Version;
        var context = SynchronizationContext.Current;
        var scheduler = context != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;

        Task.Run(() => Check(feedUri, installed)).ContinueWith(t =>
        {
            var args = t.IsFaulted ? null : t.Result;
            var handler = CheckForUpdateEvent;
            if (handler != null)
            {
                handler(args);
            }
            else if (args != null && args.IsUpdateAvailable && args.CurrentVersion != _skippedVersion)
            {
                ShowUpdateForm(args);
            }
        }, scheduler);
    }

    /// <summary>Offers the update and opens its download address when the user accepts.</summary>
    public static void ShowUpdateForm(UpdateInfoEventArgs args)
    {
        var text = $"Version {args.CurrentVersion} is available; you have version {args.InstalledVersion}.";
        if (Mandatory)
        {
            MessageBox.Show(text + "\nThe update is required and will be downloaded now.", "Update Available");
        }
        else if (MessageBox.Show(text + "\nDownload it now?", "Update Available", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
        {
            if (ShowSkipButton)
            {
                _skippedVersion = args.CurrentVersion;
            }

            return;
        }

        Process.Start(args.DownloadURL);
    }

    private static UpdateInfoEventArgs Check(Uri feedUri, Version installed)
    {
        string xml;
        using (var client = new WebClient())
        {
            xml = client.DownloadString(feedUri);
        }

        var item = XDocument.Parse(xml).Root;
        var latest = Version.Parse(item.Element("version").Value.Trim());

        return new UpdateInfoEventArgs
        {
            CurrentVersion = latest.ToString(),
            InstalledVersion = installed,
            IsUpdateAvailable = latest > installed,
            DownloadURL = item.Element("url")?.Value.Trim(),
        };
    }
}
