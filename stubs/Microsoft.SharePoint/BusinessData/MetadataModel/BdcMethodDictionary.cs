// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a named dictionary, in model order.
using System;
using System.Collections.Generic;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcMethodDictionary : Dictionary<string, IMethod>, INamedMethodDictionary
    {
        internal BdcMethodDictionary() : base(StringComparer.Ordinal)
        {
        }
    }
}
