// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): an external item returned by a connector; Update and Delete go to the Updater and Deleter method
// instances of its entity.
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.BusinessData.MetadataModel;

namespace Microsoft.SharePoint.BusinessData.Runtime
{
    internal sealed class BdcEntityInstance : IEntityInstance
    {
        private readonly BdcEntity entity;
        private readonly ILobSystemInstance lobSystemInstance;
        private readonly DynamicType values;

        internal BdcEntityInstance(BdcEntity entity, ILobSystemInstance lobSystemInstance, DynamicType values)
        {
            this.entity = entity;
            this.lobSystemInstance = lobSystemInstance;
            this.values = values;
        }

        public object this[string fieldName]
        {
            get { return values[fieldName]; }
            set { values[fieldName] = value; }
        }

        public Identity GetIdentity()
        {
            string id = entity.IdentifierFieldName();
            return new Identity(id == null ? null : values[id]);
        }

        public void Update()
        {
            entity.Execute(entity.Instance(null, MethodInstanceType.Updater), lobSystemInstance, new object[] { values });
        }

        public void Delete()
        {
            entity.Execute(entity.Instance(null, MethodInstanceType.Deleter), lobSystemInstance, GetIdentity().GetIdentifierValues());
        }
    }
}
