/*
 * Builds the map web part's startup state from the values the MapWebPart hands to the plug-in
 * (each in a hidden input whose client ID the init parameters give under the value's key). The
 * base Parse reads the culture and the site URLs; every other setting is read here under the key
 * the host writes it with, and JSON-valued settings are deserialized. An empty or missing value
 * leaves its property null (or false). The proxy URL has no key of its own: in edit mode it is
 * read from the editor part's hidden field whose client ID the host gives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Browser;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    /// <summary>
    /// Every property stays at its default until Parse runs. Parse sets each one again, so a second
    /// call replaces the first call's values.
    /// </summary>
    public class StartupArgumentParser : StartupArgumentParserBase
    {
        #region properties

        public string Title { get; private set; }

        public bool IsEditMode { get; private set; }

        public string PrintLayoutFileUrl { get; private set; }

        public string PrintPreviewDocumentLibraryUrl { get; private set; }

        public string PrintConfiguration { get; private set; }

        public string StartupConfigurationFileUrl { get; private set; }

        public string StartupLayoutFileUrl { get; private set; }

        public string StartupToolsConfigurationFileUrl { get; private set; }

        public ConfigurationStore ConfigurationStore { get; private set; }

        public List<string> AllowedCommandsInRibbon { get; private set; }

        public List<string> ContainerCommands { get; private set; }

        public List<ExtensionCommand> ExtensionCommands { get; private set; }

        public string PersonalizedConnections { get; private set; }

        public string PersonalizedMapConfiguration { get; set; }

        public string PersonalizedCustomBaseMapUrl { get; private set; }

        public string PersonalizedToolsConfiguration { get; private set; }

        public MapWebPartStartupOptions MapWebPartStartupOptions { get; private set; }

        public ObservableCollection<ExtensionBehavior> ExtensionBehaviors { get; private set; }

        public ExtensionsConfigData CustomExtensionsConfig { get; private set; }

        public RibbonConfiguration RibbonConfiguration { get; private set; }

        public List<string> ExtensionAssemblyFileNames { get; private set; }

        public string SiteThemeUrl { get; private set; }

        public string WebPartComponenentId { get; private set; }

        public string MapWebPartConnectedLayers { get; private set; }

        public string ProxyUrl { get; private set; }

        public string ArcGISOnlineConnetion { get; private set; }

        public string MapConfigurationHiddenFieldClientId { get; private set; }

        public string ProxyUrlHiddenFieldClientId { get; private set; }

        public string ConnectionsHiddenFieldClientId { get; private set; }

        public string CustomBaseMapUrlHiddenFieldClientId { get; private set; }

        public string MapWebPartStartupOptionsControlClientId { get; private set; }

        public string CustomExtensionsConfigControlClientId { get; private set; }

        public string ExtensionBehaviorsHiddenFieldClientId { get; private set; }

        public string RibbonConfigurationHiddenFieldClientId { get; private set; }

        public string RibbonXmlHiddenFieldClientId { get; private set; }

        public string ToolsConfigurationHiddenFieldClientId { get; private set; }

        public string PrintConfigurationHiddenFieldClientId { get; private set; }
        #endregion

        public StartupArgumentParser()
            : base()
        { }

        /// <summary>
        /// The order matters. The proxy URL below needs the client id read before it, and the
        /// ArcGIS Online connection needs ConfigurationStore to be deserialized before it.
        /// </summary>
        public override void Parse(IDictionary<string, string> initParams)
        {
            base.Parse(initParams);

            Title = getValue("Title");
            // Only a case-insensitive "true" turns edit mode on. A missing or empty value, "1" or
            // "yes" all give false.
            IsEditMode = "true".Equals(getValue("IsEditMode"), StringComparison.OrdinalIgnoreCase);
            PrintLayoutFileUrl = getValue("PrintLayoutFileUrl");
            PrintPreviewDocumentLibraryUrl = getValue("PrintPreviewDocumentLibraryUrl");
            PrintConfiguration = getValue("PrintConfiguration");
            StartupConfigurationFileUrl = getValue("StartupConfigurationFileUrl");
            StartupLayoutFileUrl = getValue("StartupLayoutFileUrl");
            StartupToolsConfigurationFileUrl = getValue("StartupToolsConfigurationFileUrl");
            PersonalizedConnections = getValue("PersonalizedConnections");
            // Unlike its neighbours this property has a public setter, so code outside the parser
            // may replace the value read here.
            PersonalizedMapConfiguration = getValue("PersonalizedMapConfiguration");
            PersonalizedCustomBaseMapUrl = getValue("PersonalizedCustomBaseMapUrl");
            PersonalizedToolsConfiguration = getValue("PersonalizedToolsConfiguration");
            SiteThemeUrl = getValue("SiteThemeUrl");
            // The key is spelled "WebPartComponentId"; the property name differs, but the lookup
            // must use the key the host writes.
            WebPartComponenentId = getValue("WebPartComponentId");
            MapWebPartConnectedLayers = getValue("MapWebPartConnectedLayers");

            // Each JSON setting becomes null when its value is missing or empty, not an empty
            // object or list, so readers must check for null.
            ConfigurationStore = deserialize<ConfigurationStore>("ConfigurationStore");
            AllowedCommandsInRibbon = deserialize<List<string>>("AllowedCommandsInRibbon");
            ContainerCommands = deserialize<List<string>>("ContainerCommands");
            ExtensionCommands = deserialize<List<ExtensionCommand>>("ExtensionCommands");
            MapWebPartStartupOptions = deserialize<MapWebPartStartupOptions>("MapWebPartStartupOptions");
            ExtensionBehaviors = deserialize<ObservableCollection<ExtensionBehavior>>("ExtensionBehaviors");
            // Read under "CustomExtensions", not under the property's name.
            CustomExtensionsConfig = deserialize<ExtensionsConfigData>("CustomExtensions");
            // The ribbon configuration comes from the "DefaultRibbonConfiguration" key.
            RibbonConfiguration = deserialize<RibbonConfiguration>("DefaultRibbonConfiguration");
            ExtensionAssemblyFileNames = deserialize<List<string>>("ExtensionAssemblyFileNames");

            // The client ids of the editor part's hidden fields (written only in edit mode).
            MapConfigurationHiddenFieldClientId = getValue("MapConfigurationControlClientId");
            // Read under "ProxyUrlClientId". The lookup below depends on this value being set
            // first.
            ProxyUrlHiddenFieldClientId = getValue("ProxyUrlClientId");
            ConnectionsHiddenFieldClientId = getValue("ConnectionsControlClientId");
            CustomBaseMapUrlHiddenFieldClientId = getValue("CustomBaseMapUrlControlClientId");
            MapWebPartStartupOptionsControlClientId = getValue("MapWebPartStartupOptionsControlClientId");
            CustomExtensionsConfigControlClientId = getValue("CustomExtensionsConfigControlClientId");
            ExtensionBehaviorsHiddenFieldClientId = getValue("ExtensionBehaviorsHiddenFieldClientId");
            RibbonConfigurationHiddenFieldClientId = getValue("RibbonConfigurationHiddenFieldClientId");
            RibbonXmlHiddenFieldClientId = getValue("RibbonXmlHiddenFieldClientId");
            ToolsConfigurationHiddenFieldClientId = getValue("ToolsConfigurationControlClientId");
            PrintConfigurationHiddenFieldClientId = getValue("PrintConfigurationHiddenFieldClientId");

            // The proxy URL is kept only by the editor part, in the hidden field named above.
            if (!string.IsNullOrEmpty(ProxyUrlHiddenFieldClientId))
            {
                // The value is looked up in the page's live HTML document, not in the init
                // parameters. If no element has this id, ProxyUrl stays null.
                HtmlElement proxyUrlHiddenField = HtmlPage.Document.GetElementById(ProxyUrlHiddenFieldClientId);
                if (proxyUrlHiddenField != null)
                {
                    // An empty value attribute becomes null, like every other setting.
                    ProxyUrl = getNonEmpty(proxyUrlHiddenField.GetAttribute("value"));
                }
            }

            // The host hands the ArcGIS Online connection on inside the configuration store.
            if (ConfigurationStore != null)
            {
                // An empty connection string in the store becomes null. With no store, the
                // connection stays null.
                ArcGISOnlineConnetion = getNonEmpty(ConfigurationStore.ArcGISConnection);
            }
        }

        /// <summary>
        /// Missing and empty values both come back as null, so callers only have to test for null.
        /// </summary>
        private string getValue(string key)
        {
            return getNonEmpty(GetStringValueFromHiddenField(key));
        }

        /// <summary>
        /// Only null and "" become null. A value of " " is not empty to IsNullOrEmpty and is
        /// returned unchanged.
        /// </summary>
        private static string getNonEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The class constraint lets a missing value return null. For example, a value of ["a","b"]
        /// under "AllowedCommandsInRibbon" gives a two-item list, while an empty value gives null.
        /// </summary>
        private T deserialize<T>(string key) where T : class
        {
            string value = getValue(key);
            return value == null ? null : JsonSerializer.Deserialize<T>(value);
        }
    }
}
