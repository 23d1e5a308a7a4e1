using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace PhoenixTools.Controls;

/// <summary>
/// Picks a file, dropped on it or chosen with Browse, and hands it on when Load is clicked.
/// </summary>
public partial class DropOrBrowserLoaderControl : UserControl
{
    private string _filePath;

    /// <summary>Builds the control.</summary>
    public DropOrBrowserLoaderControl()
    {
        InitializeComponent();
    }

    /// <summary>Raised by Load with the chosen file.</summary>
    public event EventHandler<FileActionEventArgs> OnFileActionClicked;

    /// <summary>Raised with a message for the user when no usable file was given.</summary>
    public event EventHandler<FileMessageEventArgs> OnLoggedMessage;

    private void OnDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] { Length: 1 } files)
        {
            OnLoggedMessage?.Invoke(this, new FileMessageEventArgs("Please drop one file."));
            return;
        }

        SelectFile(files[0]);
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog();
        if (dlg.ShowDialog() == true)
        {
            SelectFile(dlg.FileName);
        }
    }

    private void Action_Click(object sender, RoutedEventArgs e)
    {
        if (!File.Exists(_filePath))
        {
            OnLoggedMessage?.Invoke(this, new FileMessageEventArgs("Please choose a file first."));
            return;
        }

        OnFileActionClicked?.Invoke(this, new FileActionEventArgs(_filePath));
    }

    private void SelectFile(string path)
    {
        _filePath = path;
        FileNameText.Text = Path.GetFileName(path);
    }
}
