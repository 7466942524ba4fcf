// Stand-in placeholder: the parts only import the namespace Microsoft.SharePoint.Navigation, so it needs to exist; nothing in it is called.
namespace Microsoft.SharePoint.Navigation
{
    internal static class NamespacePlaceholder
    {
    }
}
