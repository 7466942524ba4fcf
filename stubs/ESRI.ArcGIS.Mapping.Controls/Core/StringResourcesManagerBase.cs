// Stand-in for the mapping framework: reads localized strings from a subclass's resource file (ResourceFileName in
// Assembly) for the current UI culture.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    public abstract class StringResourcesManagerBase
    {
        private ResourceManager resourceManager;

        public abstract Assembly Assembly { get; }

        public abstract string ResourceFileName { get; }

        /// <summary>
        /// The string of that key for the current UI culture, or null when the resources hold none.
        /// </summary>
        public string Get(string key)
        {
            if (resourceManager == null)
                resourceManager = new ResourceManager(ResourceFileName, Assembly);
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    
        /// <summary>
        /// The string for the key, or the key itself when the resources have none.
        /// </summary>
        public string GetSafe(string key)
        {
            string value = key == null ? null : Get(key);
            return value ?? key;
        }
}
}
