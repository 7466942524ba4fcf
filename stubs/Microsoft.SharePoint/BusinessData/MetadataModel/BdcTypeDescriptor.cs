// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a type descriptor read from the model.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.BusinessData.MetadataModel;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcTypeDescriptor : ITypeDescriptor
    {
        internal BdcTypeDescriptor(XElement e)
        {
            Name = BdcXml.Attr(e, "Name");
            TypeName = BdcXml.Attr(e, "TypeName");
            IsCollection = string.Equals(BdcXml.Attr(e, "IsCollection"), "true", System.StringComparison.OrdinalIgnoreCase);
            IdentifierName = BdcXml.Attr(e, "IdentifierName");
            Children = BdcXml.Children(e, "TypeDescriptors", "TypeDescriptor").Select(c => new BdcTypeDescriptor(c)).ToList();
        }

        public string Name { get; }

        public string TypeName { get; }

        public bool IsCollection { get; }

        public bool IsIdentifierSet { get { return !string.IsNullOrEmpty(IdentifierName); } }

        public string IdentifierName { get; }

        internal List<BdcTypeDescriptor> Children { get; }
    }
}
