// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the fields a method instance returns.
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.Runtime;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcView : IView
    {
        internal BdcView(string name, BdcFieldCollection fields)
        {
            Name = name;
            Fields = fields;
        }

        public string Name { get; }

        public IFieldCollection Fields { get; }
    }
}
