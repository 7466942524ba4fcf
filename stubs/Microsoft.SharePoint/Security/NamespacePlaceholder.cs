// Stand-in placeholder: the parts only import the namespace Microsoft.SharePoint.Security, so it needs to exist; nothing in it is called.
namespace Microsoft.SharePoint.Security
{
    internal static class NamespacePlaceholder
    {
    }
}
