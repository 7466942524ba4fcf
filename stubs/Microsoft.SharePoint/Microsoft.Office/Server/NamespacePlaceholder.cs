// Stand-in placeholder: the parts only import the namespace Microsoft.Office.Server, so it needs to exist; nothing in it is called.
namespace Microsoft.Office.Server
{
    internal static class NamespacePlaceholder
    {
    }
}
