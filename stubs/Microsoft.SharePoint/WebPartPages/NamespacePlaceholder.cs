// Stand-in placeholder: the parts only import the namespace Microsoft.SharePoint.WebPartPages, so it needs to exist; nothing in it is called.
namespace Microsoft.SharePoint.WebPartPages
{
    internal static class NamespacePlaceholder
    {
    }
}
