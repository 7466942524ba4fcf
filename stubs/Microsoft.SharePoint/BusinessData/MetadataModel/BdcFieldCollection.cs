// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the fields of a view.
using System.Collections.Generic;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.Runtime;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcFieldCollection : List<IField>, IFieldCollection
    {
    }
}
