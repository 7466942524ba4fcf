// Stand-in for Silverlight's Page, for the parts whose pages override OnNavigatedTo: compiled into such a part
// (<Compile Include=".../stubs/System.Windows.Controls.Navigation/Page.cs" />), it takes the place of WPF's Page there
// (warning CS0436) so that `: Page` and the XAML's navigation:Page give the page NavigationPage's OnNavigatedTo.
namespace System.Windows.Controls
{
    public class Page : NavigationPage
    {
    }
}
