// Stand-in for the Silverlight SDK's XML namespaces: the "sdk" namespace names the WPF controls the parts' XAML places
// under it (forwarded here so the XAML compiler finds them), and HyperlinkButton joins the default presentation namespace.
using System.Runtime.CompilerServices;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk", "System.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "System.Windows.Controls")]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.GridSplitter))]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.DataGrid))]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.DataGridTemplateColumn))]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.DataGridTextColumn))]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.TreeView))]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.TreeViewItem))]
