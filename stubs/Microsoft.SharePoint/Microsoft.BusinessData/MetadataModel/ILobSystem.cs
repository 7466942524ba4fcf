// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a LOB system (its properties name the connector class).
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.BusinessData.MetadataModel
{
    public interface ILobSystem
    {
        string Name { get; }

        INamedPropertyDictionary GetProperties();

        INamedLobSystemInstanceDictionary GetLobSystemInstances();
    }
}
