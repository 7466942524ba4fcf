// Stand-in placeholder: the parts only import the namespace Microsoft.SharePoint.SPSecureStore, so it needs to exist; nothing in it is called.
namespace Microsoft.SharePoint.SPSecureStore
{
    internal static class NamespacePlaceholder
    {
    }
}
