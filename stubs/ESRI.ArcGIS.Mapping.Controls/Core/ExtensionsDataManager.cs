// Stand-in for the mapping framework: reads, sets and deletes the saved configuration of an extension in the
// extensions' configuration data.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;

    public class ExtensionsDataManager
    {
        public ExtensionsConfigData ExtensionsConfigData { get; set; }

        public string GetExtensionDataForExtension(string extensionId)
        {
            string data;
            if (extensionId == null || ExtensionsConfigData == null || ExtensionsConfigData.ExtensionsData == null
                || !ExtensionsConfigData.ExtensionsData.TryGetValue(extensionId, out data))
                return null;
            return data;
        }

        public void SetExtensionDataForExtension(string extensionId, string data)
        {
            if (extensionId == null)
                return;
            if (ExtensionsConfigData == null)
                ExtensionsConfigData = new ExtensionsConfigData();
            if (ExtensionsConfigData.ExtensionsData == null)
                ExtensionsConfigData.ExtensionsData = new Dictionary<string, string>();
            ExtensionsConfigData.ExtensionsData[extensionId] = data;
        }

        public void DeleteExtensionData(string extensionId)
        {
            if (extensionId != null && ExtensionsConfigData != null && ExtensionsConfigData.ExtensionsData != null)
                ExtensionsConfigData.ExtensionsData.Remove(extensionId);
        }
    }
}
