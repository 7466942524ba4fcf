// Tests of the map web part app's startup: the init parameters the MapWebPart writes, read by the app's parser.
namespace MapWebPartAppTests
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Browser;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart;
    using Tests;
    using Xunit;

    /// <summary>
    /// Checks the map web part app's StartupArgumentParser against the values the host writes in
    /// view mode and in edit mode. In edit mode some client IDs point at the editor part's own
    /// fields.
    /// </summary>
    public class MapWebPartStartupTests
    {
        /// <summary>
        /// The component ID prefixes the ribbon tab ID and the allowed and container command names,
        /// and it is also written as the value of "WebPartComponentId".
        /// </summary>
        const string ComponentId = "WebPartWPQ2";

        // The values MapWebPart.initializeSilverlightComponent writes in view mode, serialized as it serializes them.
        static Dictionary<string, string> HostParameters()
        {
            // A ribbon with one tab and no groups, serialized under "DefaultRibbonConfiguration".
            // The parser is expected to expose it as RibbonConfiguration.
            var ribbon = new RibbonConfiguration
            {
                Tabs = new List<RibbonTab>
                {
                    new RibbonTab { Id = ComponentId + "_MapTab", Title = "Map", Groups = new List<RibbonGroup>() }
                }
            };
            // The command's Path uses "->" between levels, and its CommandValueId is a
            // semicolon-separated string that is stored as plain text inside the JSON.
            var extensionCommands = new List<ExtensionCommand>
            {
                new ExtensionCommand { ControlId = "c1", Title = "Measure", Command = "c1.Command", CommandValueId = "Type=M;Assembly=A;IsCustomCommand=true", Path = "Map->Tools->Measure" }
            };
            // One enabled behavior, serialized as a JSON list under "ExtensionBehaviors".
            var behaviors = new List<ExtensionBehavior>
            {
                new ExtensionBehavior { BehaviorId = "b1", Title = "Identify", IsEnabled = true, Command = "b1.Command" }
            };
            // Values a new web part has not set yet are written as empty strings. The personalized
            // connections and map are XML text that the parser is expected to pass through without
            // parsing.
            return new Dictionary<string, string>
            {
                { "SiteUrl", "http://sp.example.invalid/sites/maps" },
                { "Title", "Parcels" },
                { "RootSiteUrl", "http://sp.example.invalid" },
                { "WebApplicationUrl", "http://sp.example.invalid" },
                { "SiteName", "Maps" },
                { "IsEditMode", "False" },
                { "SharePointServerVersion", "2013" },
                { "PrintLayoutFileUrl", "http://sp.example.invalid/Esri Maps Printing Files/Basic.xaml" },
                { "PrintPreviewDocumentLibraryUrl", "http://sp.example.invalid/Esri Maps Print Previews" },
                { "StartupConfigurationFileUrl", "http://sp.example.invalid/Esri Maps Configuration Files/Map.xml" },
                { "StartupLayoutFileUrl", "http://sp.example.invalid/Esri Maps Configuration Files/Layout.xaml" },
                { "StartupToolsConfigurationFileUrl", "http://sp.example.invalid/Esri Maps Configuration Files/Tools.xml" },
                { "ConfigurationStore", JsonSerializer.Serialize(new ConfigurationStore { GeometryService = "http://gis.example.invalid/Geometry", ArcGISConnection = "http://www.arcgis.com" }) },
                { "AllowedCommandsInRibbon", JsonSerializer.Serialize(new List<string> { ComponentId + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.MapContents" }) },
                { "ContainerCommands", JsonSerializer.Serialize(new List<string> { ComponentId + "_tab.Command" }) },
                { "ExtensionCommands", JsonSerializer.Serialize(extensionCommands) },
                { "PersonalizedConnections", "<ArrayOfConnection />" },
                { "PersonalizedMapConfiguration", "<Map />" },
                { "PersonalizedCustomBaseMapUrl", "" },
                { "MapWebPartStartupOptions", "" },
                { "ExtensionBehaviors", JsonSerializer.Serialize(behaviors) },
                { "PersonalizedToolsConfiguration", "" },
                { "CustomExtensions", "" },
                { "WebPartComponentId", ComponentId },
                { "ExtensionAssemblyFileNames", JsonSerializer.Serialize(new List<string> { "Measure.dll" }) },
                { "DefaultRibbonConfiguration", JsonSerializer.Serialize(ribbon) },
                { "PrintConfiguration", "" },
            };
        }

        [Fact]
        public void Parser_ReadsWhatTheMapWebPartWrites()
        {
            var parser = new StartupArgumentParser();
            // Every value, JSON or plain, is read through the page input that Render names for its
            // key.
            parser.Parse(HiddenFieldPage.Render(HostParameters()));

            Assert.Equal("http://sp.example.invalid/sites/maps", parser.SiteUrl);
            Assert.Equal("http://sp.example.invalid", parser.RootSiteUrl);
            Assert.Equal("2013", parser.SharePointServerVersion);
            Assert.Equal("Parcels", parser.Title);
            Assert.False(parser.IsEditMode);
            Assert.Equal("http://sp.example.invalid/Esri Maps Configuration Files/Layout.xaml", parser.StartupLayoutFileUrl);
            // The personalized map XML is expected back as the same string, without parsing or
            // reformatting.
            Assert.Equal("<Map />", parser.PersonalizedMapConfiguration);
            // Written under another name than the property.
            Assert.Equal(ComponentId, parser.WebPartComponenentId);
            // The tab is expected under RibbonConfiguration even though the key is
            // "DefaultRibbonConfiguration".
            Assert.Equal(ComponentId + "_MapTab", Assert.Single(parser.RibbonConfiguration.Tabs).Id);
            // JSON values.
            Assert.Equal("http://gis.example.invalid/Geometry", parser.ConfigurationStore.GeometryService);
            // The host writes no key of its own for this value; it is expected to come from the
            // ArcGISConnection inside the serialized ConfigurationStore.
            Assert.Equal("http://www.arcgis.com", parser.ArcGISOnlineConnetion);
            Assert.Equal(ComponentId + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.MapContents", Assert.Single(parser.AllowedCommandsInRibbon));
            Assert.Equal(ComponentId + "_tab.Command", Assert.Single(parser.ContainerCommands));
            Assert.Equal("Map->Tools->Measure", Assert.Single(parser.ExtensionCommands).Path);
            Assert.Equal("Identify", Assert.Single(parser.ExtensionBehaviors).Title);
            Assert.Equal("Measure.dll", Assert.Single(parser.ExtensionAssemblyFileNames));
            // Empty values (a new web part) and keys the host leaves out stay null, so the app's defaults apply.
            Assert.Null(parser.PrintConfiguration);
            // "MapWebPartStartupOptions" is written as an empty string, so this checks the
            // empty-value case. "SiteThemeUrl" and the map configuration field ID have no key at
            // all in view mode.
            Assert.Null(parser.MapWebPartStartupOptions);
            Assert.Null(parser.CustomExtensionsConfig);
            Assert.Null(parser.SiteThemeUrl);
            Assert.Null(parser.MapConfigurationHiddenFieldClientId);
        }

        /// <summary>
        /// In edit mode the host adds keys whose values are client IDs of fields in the editor
        /// part. All of them are expected back as IDs, except the proxy URL, which is expected to
        /// be read from the field it names.
        /// </summary>
        [Fact]
        public void Parser_InEditMode_TakesTheEditorPartFieldsUnderTheHostsKeys()
        {
            // The editor part (tool pane "tp") keeps the proxy URL in a hidden field of its own.
            string toolPane = "tp" + Guid.NewGuid().ToString("N");
            // Creates the editor part's proxy field directly on the page. Render will create a
            // second input whose value is this field's id.
            HtmlElement proxyUrlField = HtmlPage.Document.CreateElement("input");
            proxyUrlField.Id = toolPane + "_ProxyUrl";
            proxyUrlField.SetAttribute("value", "http://sp.example.invalid/proxy.ashx");
            HtmlPage.Document.Body.AppendChild(proxyUrlField);

            var values = HostParameters();
            values["IsEditMode"] = "True";
            // The host's keys end in "ControlClientId", but the parser is expected to expose them
            // through properties ending in "HiddenFieldClientId". Only the id is kept; the field
            // is not read.
            values.Add("MapConfigurationControlClientId", toolPane + "_MapConfiguration");
            values.Add("ProxyUrlClientId", toolPane + "_ProxyUrl");
            values.Add("ConnectionsControlClientId", toolPane + "_Connections");
            values.Add("CustomBaseMapUrlControlClientId", toolPane + "_CustomBaseMapUrl");
            values.Add("ToolsConfigurationControlClientId", toolPane + "_ToolsConfiguration");
            values.Add("RibbonConfigurationHiddenFieldClientId", toolPane + "_RibbonConfiguration");

            var parser = new StartupArgumentParser();
            // For the proxy key there are two lookups: from the init parameter to the Render
            // input, which holds this field's id, and from that id to this field, which holds the
            // URL.
            parser.Parse(HiddenFieldPage.Render(values));

            Assert.True(parser.IsEditMode);
            Assert.Equal(toolPane + "_MapConfiguration", parser.MapConfigurationHiddenFieldClientId);
            Assert.Equal(toolPane + "_Connections", parser.ConnectionsHiddenFieldClientId);
            Assert.Equal(toolPane + "_CustomBaseMapUrl", parser.CustomBaseMapUrlHiddenFieldClientId);
            Assert.Equal(toolPane + "_ToolsConfiguration", parser.ToolsConfigurationHiddenFieldClientId);
            Assert.Equal(toolPane + "_RibbonConfiguration", parser.RibbonConfigurationHiddenFieldClientId);
            // Unlike the IDs above, ProxyUrl is expected to hold the proxy field's value, so the
            // parser follows the second lookup for this key only.
            Assert.Equal("http://sp.example.invalid/proxy.ashx", parser.ProxyUrl);
        }
    }
}
