// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the filters of a method instance (the models here declare none).
using System.Collections.Generic;
using Microsoft.BusinessData.Runtime;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcFilterCollection : List<IFilter>, IFilterCollection
    {
    }
}
