// Stand-in placeholder: the parts only import the namespace Microsoft.Office.Server.Utilities, so it needs to exist; nothing in it is called.
namespace Microsoft.Office.Server.Utilities
{
    internal static class NamespacePlaceholder
    {
    }
}
