// Stand-in placeholder: the parts only import the namespace Microsoft.BusinessData.SharedService, so it needs to exist; nothing in it is called.
namespace Microsoft.BusinessData.SharedService
{
    internal static class NamespacePlaceholder
    {
    }
}
