// Stand-in for the LOB system of an external content type in the client object model.
using System;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.SharePoint.Client;

namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// Loading it here reads no values; it only resolves the server object.
    /// </summary>
    public class LobSystem : ClientObject
    {
        private readonly Func<ILobSystem> resolve;

        internal LobSystem(ClientContext context, Func<ILobSystem> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        internal ILobSystem ServerObject
        {
            get { return resolve(); }
        }

        public LobSystemInstanceCollection GetLobSystemInstances()
        {
            return new LobSystemInstanceCollection(Context, this);
        }

        internal override void Retrieve()
        {
            ILobSystem server = ServerObject;
        }
    }
}
