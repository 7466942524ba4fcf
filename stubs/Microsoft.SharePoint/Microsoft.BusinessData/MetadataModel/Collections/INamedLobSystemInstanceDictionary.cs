// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a LOB system's instances, by name.
using System.Collections.Generic;

namespace Microsoft.BusinessData.MetadataModel.Collections
{
    public interface INamedLobSystemInstanceDictionary : IDictionary<string, ILobSystemInstance>
    {
    }
}
