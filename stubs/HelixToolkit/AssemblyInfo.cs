// Stand-in for HelixToolkit.Wpf's XAML namespace mapping: lets LANNENIA's XAML use xmlns:helix="http://helix-toolkit.org/wpf".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
[assembly: XmlnsPrefix("http://helix-toolkit.org/wpf", "helix")]
