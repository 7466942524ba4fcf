// Stand-in placeholder: the parts only import the namespace Microsoft.Office.Server.Administration, so it needs to exist; nothing in it is called.
namespace Microsoft.Office.Server.Administration
{
    internal static class NamespacePlaceholder
    {
    }
}
