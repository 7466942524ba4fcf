// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a method's instances, by name.
using System.Collections.Generic;

namespace Microsoft.BusinessData.MetadataModel.Collections
{
    public interface INamedMethodInstanceDictionary : IDictionary<string, IMethodInstance>
    {
    }
}
