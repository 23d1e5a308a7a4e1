using System;
using System.Windows;
using System.Windows.Controls;

namespace PhoenixTools.Controls;

/// <summary>
/// The program's menu bar: each menu item raises one event, which the main window handles.
/// </summary>
public partial class MenuBarControl : UserControl
{
    /// <summary>
    /// Builds the menu.
    /// </summary>
    public MenuBarControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Raised by File > Exit.
    /// </summary>
    public event EventHandler OnExit_Clicked;

    /// <summary>
    /// Raised by Printer > Reconnect.
    /// </summary>
    public event EventHandler OnReconnect_Click;

    /// <summary>
    /// Raised by File > Settings.
    /// </summary>
    public event EventHandler OnSettings_Clicked;

    /// <summary>
    /// Raised by Help > Release Notes.
    /// </summary>
    public event EventHandler OnReleaseNotes_Clicked;

    /// <summary>
    /// Raised by Help > User Manual.
    /// </summary>
    public event EventHandler OnHelp_Clicked;

    /// <summary>
    /// Raised by Help > Check for Updates.
    /// </summary>
    public event EventHandler OnCheckForUpdates_Clicked;

    /// <summary>
    /// Raised by Help > About.
    /// </summary>
    public event EventHandler OnAbout_Clicked;

    /// <summary>
    /// Raised by Help > Licenses.
    /// </summary>
    public event EventHandler OnLicenses_Clicked;

    /// <summary>
    /// Raised by File > Show Logs.
    /// </summary>
    public event EventHandler OnShowLogs_Clicked;

    /// <summary>
    /// Raised by File > Save Configuration.
    /// </summary>
    public event EventHandler OnSaveConfig_Clicked;

    /// <summary>
    /// Raised by File > Load Configuration.
    /// </summary>
    public event EventHandler OnLoadConfig_Clicked;

    /// <summary>
    /// Raised by Printer > Driver Check.
    /// </summary>
    public event EventHandler OnDriverCheck_Clicked;

    /// <summary>
    /// Raised by Printer > Ghost Mode with whether ghost mode is now on.
    /// </summary>
    public event EventHandler<bool> OnGhostMode_Clicked;

    private void Exit_Click(object sender, RoutedEventArgs e) => OnExit_Clicked?.Invoke(this, EventArgs.Empty);

    private void Reconnect_Click(object sender, RoutedEventArgs e) => OnReconnect_Click?.Invoke(this, EventArgs.Empty);

    private void Settings_Click(object sender, RoutedEventArgs e) => OnSettings_Clicked?.Invoke(this, EventArgs.Empty);

    private void ReleaseNotes_Click(object sender, RoutedEventArgs e) => OnReleaseNotes_Clicked?.Invoke(this, EventArgs.Empty);

    private void Help_Click(object sender, RoutedEventArgs e) => OnHelp_Clicked?.Invoke(this, EventArgs.Empty);

    private void CheckForUpdates_Click(object sender, RoutedEventArgs e) => OnCheckForUpdates_Clicked?.Invoke(this, EventArgs.Empty);

    private void About_Click(object sender, RoutedEventArgs e) => OnAbout_Clicked?.Invoke(this, EventArgs.Empty);

    private void Licenses_Click(object sender, RoutedEventArgs e) => OnLicenses_Clicked?.Invoke(this, EventArgs.Empty);

    private void ShowLogs_Click(object sender, RoutedEventArgs e) => OnShowLogs_Clicked?.Invoke(this, EventArgs.Empty);

    private void SaveConfig_Click(object sender, RoutedEventArgs e) => OnSaveConfig_Clicked?.Invoke(this, EventArgs.Empty);

    private void LoadConfig_Click(object sender, RoutedEventArgs e) => OnLoadConfig_Clicked?.Invoke(this, EventArgs.Empty);

    private void DriverCheck_Click(object sender, RoutedEventArgs e) => OnDriverCheck_Clicked?.Invoke(this, EventArgs.Empty);

    private void GhostMode_Click(object sender, RoutedEventArgs e) =>
        OnGhostMode_Clicked?.Invoke(this, ((MenuItem)sender).IsChecked);
}
