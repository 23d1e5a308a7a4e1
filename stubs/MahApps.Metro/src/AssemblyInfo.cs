// Stand-in for the MahApps.Metro package (not served by the package registry here): maps the XAML
// namespace the program uses onto the stand-in controls.
using System.Runtime.CompilerServices;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: InternalsVisibleTo("MahApps.Metro.SimpleChildWindow")]
