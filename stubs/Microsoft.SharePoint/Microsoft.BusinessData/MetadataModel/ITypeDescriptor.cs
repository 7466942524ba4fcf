// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the type descriptor of a field.
namespace Microsoft.BusinessData.MetadataModel
{
    public interface ITypeDescriptor
    {
        string Name { get; }

        string TypeName { get; }

        bool IsCollection { get; }

        // True when the descriptor carries an identifier (IdentifierName in the model).
        bool IsIdentifierSet { get; }

        string IdentifierName { get; }
    }
}
