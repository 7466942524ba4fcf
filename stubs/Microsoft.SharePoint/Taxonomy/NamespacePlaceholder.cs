// Stand-in placeholder: the parts only import the namespace Microsoft.SharePoint.Taxonomy, so it needs to exist; nothing in it is called.
namespace Microsoft.SharePoint.Taxonomy
{
    internal static class NamespacePlaceholder
    {
    }
}
