// Stand-in for an instance of a LOB system (its connection) in the client object model.
using System;
using Microsoft.SharePoint.Client;

namespace Microsoft.BusinessData.MetadataModel
{
    public class LobSystemInstance : ClientObject
    {
        private readonly Func<ILobSystemInstance> resolve;

        internal LobSystemInstance(ClientContext context, Func<ILobSystemInstance> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        internal ILobSystemInstance ServerObject
        {
            get { return resolve(); }
        }

        internal override void Retrieve()
        {
            ILobSystemInstance server = ServerObject;
        }
    }
}
