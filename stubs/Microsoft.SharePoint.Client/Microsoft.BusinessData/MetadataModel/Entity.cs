// Stand-in for an external content type in the client object model: it stands for the entity of the server's business
// data catalog, gives its LOB system and finds one external item by its encoded BDC identity.
using System;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.Client;

namespace Microsoft.BusinessData.MetadataModel
{
    public class Entity : ClientObject
    {
        private readonly Func<IEntity> resolve;

        internal Entity(ClientContext context, Func<IEntity> resolve)
            : base(context)
        {
            this.resolve = resolve;
        }

        internal IEntity ServerObject
        {
            get { return resolve(); }
        }

        public LobSystem GetLobSystem()
        {
            return new LobSystem(Context, () => ServerObject.GetLobSystem());
        }

        /// <summary>
        /// The external item whose encoded identity is bdcIdentity, read through the entity's SpecificFinder method
        /// instance of that name on the given LOB system instance.
        /// </summary>
        public EntityInstance FindSpecificByBdcId(string bdcIdentity, string specificFinderName, LobSystemInstance lobSystemInstance)
        {
            return new EntityInstance(Context, () => ServerBridge.FindSpecific(ServerObject, bdcIdentity, specificFinderName, lobSystemInstance.ServerObject));
        }

        internal override void Retrieve()
        {
            IEntity entity = ServerObject;
        }
    }
}
