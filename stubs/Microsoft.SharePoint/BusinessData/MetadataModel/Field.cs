// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a field of a view: a leaf type descriptor of a method's return parameter.
using Microsoft.BusinessData.MetadataModel;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    public class Field : IField
    {
        internal Field(ITypeDescriptor typeDescriptor)
        {
            TypeDescriptor = typeDescriptor;
        }

        public string Name { get { return TypeDescriptor.Name; } }

        public string DefaultDisplayName { get { return TypeDescriptor.Name; } }

        public ITypeDescriptor TypeDescriptor { get; }
    }
}
