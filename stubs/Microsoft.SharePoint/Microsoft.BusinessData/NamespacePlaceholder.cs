// Stand-in placeholder: the parts only import the namespace Microsoft.BusinessData, so it needs to exist; nothing in it is called.
namespace Microsoft.BusinessData
{
    internal static class NamespacePlaceholder
    {
    }
}
