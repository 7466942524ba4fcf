// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): an entity's methods, by name.
using System.Collections.Generic;

namespace Microsoft.BusinessData.MetadataModel.Collections
{
    public interface INamedMethodDictionary : IDictionary<string, IMethod>
    {
    }
}
