// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): a LOB system read from the model; its SystemUtilityTypeName property names the connector class, which is
// created by reflection for each call.
using System;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;

namespace Microsoft.SharePoint.BusinessData.MetadataModel
{
    internal sealed class BdcLobSystem : ILobSystem
    {
        private readonly BdcPropertyDictionary properties;
        private readonly BdcLobSystemInstanceDictionary instances = new BdcLobSystemInstanceDictionary();

        internal BdcLobSystem(XElement e)
        {
            Name = BdcXml.Attr(e, "Name");
            properties = BdcXml.Properties(e);
            foreach (XElement i in BdcXml.Children(e, "LobSystemInstances", "LobSystemInstance"))
            {
                BdcLobSystemInstance instance = new BdcLobSystemInstance(i, this);
                instances[instance.Name] = instance;
            }
        }

        public string Name { get; }

        public INamedPropertyDictionary GetProperties()
        {
            return properties;
        }

        public INamedLobSystemInstanceDictionary GetLobSystemInstances()
        {
            return instances;
        }

        internal ISystemUtility CreateSystemUtility()
        {
            object name;
            if (!properties.TryGetValue("SystemUtilityTypeName", out name) || name == null)
                throw new InvalidOperationException("The LOB system " + Name + " names no SystemUtilityTypeName.");
            string text = ((string)name).Trim();
            int comma = text.IndexOf(',');
            string typeName = comma < 0 ? text : text.Substring(0, comma).Trim();
            string assemblyName = comma < 0 ? string.Empty : text.Substring(comma + 1).Trim();
            Type type = Type.GetType(assemblyName.Length == 0 ? typeName : typeName + ", " + assemblyName, false);
            if (type == null)
            {
                string simple = assemblyName.Split(',')[0].Trim();
                foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (simple.Length == 0 || loaded.GetName().Name == simple)
                    {
                        type = loaded.GetType(typeName, false);
                        if (type != null)
                            break;
                    }
                }
            }
            if (type == null)
                throw new InvalidOperationException("The connector " + text + " cannot be loaded.");
            return (ISystemUtility)Activator.CreateInstance(type);
        }
    }
}
