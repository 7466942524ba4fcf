// Stand-in helper, business data half: how the BCS client types are answered from the business data catalog of the
// in-memory SharePoint stand-in (the BDC service's catalog for the web's site collection).
using System.Collections.Generic;
using System.Linq;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.BusinessData.Infrastructure;
using Microsoft.SharePoint.BusinessData.SharedService;

namespace Microsoft.SharePoint.Client
{
    internal static partial class ServerBridge
    {
        internal static IEntity GetEntity(SPWeb web, string @namespace, string name)
        {
            BdcService service = SPFarm.Local.Services.GetValue<BdcService>(string.Empty);
            if (service == null)
                throw new System.InvalidOperationException("The Business Data Connectivity service is not available.");
            IMetadataCatalog catalog = service.GetDatabaseBackedMetadataCatalog(SPServiceContext.GetContext(web.Site));
            return catalog.GetEntity(@namespace, name);
        }

        internal static IEnumerable<ILobSystemInstance> GetLobSystemInstances(ILobSystem lobSystem)
        {
            return lobSystem.GetLobSystemInstances().Values.ToList();
        }

        /// <summary>
        /// The external item whose identity is encoded in bdcIdentity, read by the named specific finder.
        /// </summary>
        internal static IEntityInstance FindSpecific(IEntity entity, string bdcIdentity, string specificFinderName, ILobSystemInstance lobSystemInstance)
        {
            var identity = new Identity(EntityInstanceIdEncoder.DecodeEntityInstanceId(bdcIdentity));
            return entity.FindSpecific(identity, specificFinderName, lobSystemInstance);
        }

        internal static void UpdateEntityInstance(IEntityInstance entityInstance, Dictionary<string, object> changes)
        {
            foreach (KeyValuePair<string, object> change in changes)
                entityInstance[change.Key] = change.Value;
            entityInstance.Update();
        }
    }
}
