// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a LOB system instance.
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.BusinessData.MetadataModel
{
    public interface ILobSystemInstance
    {
        string Name { get; }

        INamedPropertyDictionary GetProperties();

        ILobSystem GetLobSystem();
    }
}
