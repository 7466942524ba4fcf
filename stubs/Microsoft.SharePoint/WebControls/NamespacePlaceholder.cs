// Stand-in placeholder: the parts only import the namespace Microsoft.SharePoint.WebControls, so it needs to exist; nothing in it is called.
namespace Microsoft.SharePoint.WebControls
{
    internal static class NamespacePlaceholder
    {
    }
}
