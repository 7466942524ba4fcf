// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a named dictionary, in model order.
using System;
using System.Collections.Generic;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcPropertyDictionary : Dictionary<string, object>, INamedPropertyDictionary
    {
        internal BdcPropertyDictionary() : base(StringComparer.Ordinal)
        {
        }
    }
}
