// Stand-in for the instances of a LOB system in the client object model.
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace Microsoft.BusinessData.MetadataModel.Collections
{
    /// <summary>
    /// Empty until loaded here, where the client library throws for unloaded collections.
    /// </summary>
    public class LobSystemInstanceCollection : ClientObjectCollection<LobSystemInstance>
    {
        private readonly LobSystem lobSystem;

        internal LobSystemInstanceCollection(ClientContext context, LobSystem lobSystem)
            : base(context)
        {
            this.lobSystem = lobSystem;
        }

        internal override IEnumerable<LobSystemInstance> RetrieveItems()
        {
            return FromServerItems(ServerBridge.GetLobSystemInstances(lobSystem.ServerObject), server => new LobSystemInstance(Context, server));
        }
    }
}
