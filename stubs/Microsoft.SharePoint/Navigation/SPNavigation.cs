// Stand-in for SharePoint's navigation namespace, which the field editor imports; the web's navigation nodes.
namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
    }
}
