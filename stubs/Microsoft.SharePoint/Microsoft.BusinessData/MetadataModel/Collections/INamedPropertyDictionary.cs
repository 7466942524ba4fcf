// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): properties of a metadata object, by name.
using System.Collections.Generic;

namespace Microsoft.BusinessData.MetadataModel.Collections
{
    public interface INamedPropertyDictionary : IDictionary<string, object>
    {
    }
}
