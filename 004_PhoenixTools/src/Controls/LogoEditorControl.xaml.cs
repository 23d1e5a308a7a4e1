using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PhoenixTools.ViewModels;
using ZenvoVo.Imaging;

namespace PhoenixTools.Controls;

/// <summary>
/// Editor of one of the printer's logos. Its data and logic are those of the
/// <see cref="LogoEditorViewModel"/> it shows (its DataContext); this control only adds the view.
/// </summary>
public partial class LogoEditorControl : UserControl
{
    private readonly LogoEditorViewModel _viewModel;

    /// <summary>
    /// Creates the editor of logo <paramref name="index"/>, stored at <paramref name="logoPath"/> and
    /// made from <paramref name="sourceLogoPath"/> (the stored logo itself when empty), and loads it.
    /// </summary>
    public LogoEditorControl(string logoPath, string sourceLogoPath, string title, int index)
    {
        InitializeComponent();
        // LogoPath first: an empty source falls back to it.
        _viewModel = new LogoEditorViewModel { Index = index, LogoID = title, LogoPath = logoPath };
        _viewModel.SourceLogoPath = sourceLogoPath;
        _viewModel.UpdateLogoByTag();
        DataContext = _viewModel;
    }

    /// <summary>Gets the dithering algorithms, in the order of their ids.</summary>
    public static Array DitherOptions { get; } = Enum.GetValues(typeof(DitherAlgorithms));

    /// <summary>Gets the path of the logo file sent to the printer.</summary>
    public string LogoPath => _viewModel.LogoPath;

    /// <summary>Gets or sets the path of the image the logo is made from.</summary>
    public string SourceLogoPath
    {
        get => _viewModel.SourceLogoPath;
        set => _viewModel.SourceLogoPath = value;
    }

    /// <summary>Gets or sets the logo.</summary>
    public BasePrintLogo Logo
    {
        get => _viewModel.Logo;
        set => _viewModel.Logo = value;
    }

    /// <summary>Saves the logo to <see cref="LogoPath"/>.</summary>
    public void Commit() => _viewModel.Commit();

    private void LoadImage_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog { Filter = "Images (*.bmp;*.png;*.jpg;*.gif)|*.bmp;*.png;*.jpg;*.jpeg;*.gif|All files (*.*)|*.*" };
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        // The chosen image is copied into the logo folder; that copy is the source the editor
        // keeps and re-converts.
        var copy = _viewModel.CopyImageToLogoDir(dlg.FileName);
        if (!string.IsNullOrEmpty(copy))
        {
            _viewModel.LoadImage(copy);
        }
    }

    private void Update_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.UpdateLogoByTag(true);
    }
}
