// Stand-in for Silverlight's navigation assembly: the parts' XAML names Page and Frame in it; they are WPF's.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(System.Windows.Controls.Page))]
[assembly: TypeForwardedTo(typeof(System.Windows.Controls.Frame))]
