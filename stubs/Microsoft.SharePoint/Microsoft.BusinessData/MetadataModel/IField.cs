// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a field of a view.
namespace Microsoft.BusinessData.MetadataModel
{
    public interface IField
    {
        string Name { get; }

        string DefaultDisplayName { get; }

        ITypeDescriptor TypeDescriptor { get; }
    }
}
