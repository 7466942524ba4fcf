// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a LOB system instance read from the model.
using System.Xml.Linq;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcLobSystemInstance : ILobSystemInstance
    {
        private readonly BdcPropertyDictionary properties;

        internal BdcLobSystemInstance(XElement e, BdcLobSystem lobSystem)
        {
            Name = BdcXml.Attr(e, "Name");
            properties = BdcXml.Properties(e);
            LobSystem = lobSystem;
        }

        public string Name { get; }

        internal BdcLobSystem LobSystem { get; }

        public INamedPropertyDictionary GetProperties()
        {
            return properties;
        }

        public ILobSystem GetLobSystem()
        {
            return LobSystem;
        }
    }
}
