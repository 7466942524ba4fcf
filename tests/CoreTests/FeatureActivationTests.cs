// Tests of the site feature's activation on the in-memory farm (the host test activates it as SharePoint does): what
// the pages and web parts read back from the lists it provisions, and activating again over them.
namespace CoreTests
{
    using System;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Workflow;
    using Xunit;

    [Collection("In-memory farm")]
    public class FeatureActivationTests
    {
        /// <summary>
        /// Fixed id of the connect workflow template that NewSite registers on every new site.
        /// </summary>
        static readonly Guid ConnectWorkflow = new Guid("d4d8368e-a14c-4fd5-9161-b050effb6abe");

        // A new site collection at the root of its own host, with a sub-web and the connect workflow installed.
        internal static SPSite NewSite()
        {
            // A random eight-hex-digit host gives each test a site collection of its own on the
            // shared farm.
            SPSite site = SPFarm.Local.CreateSite("http://h3-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            site.RootWeb.Webs.Add("team/sub");
            site.RootWeb.WorkflowTemplates.Add(new SPWorkflowTemplate(ConnectWorkflow, "Esri Maps Connect"));
            // Several helpers checked below take no site or web argument yet must resolve to this
            // site's URL, so the current context is pointed at the new root web.
            SPContext.Current = new SPContext(site.RootWeb);
            return site;
        }

        internal static void Activate(SPSite site)
        {
            // Each call builds a feature with a fresh id and runs the receiver directly, so
            // activating twice can be tested.
            new MapWebPartFeatureReceiverBase().FeatureActivated(new SPFeatureReceiverProperties(new SPFeature(site, Guid.NewGuid())));
        }

        /// <summary>
        /// Single throws when the setting is missing or present more than once, so every read also
        /// checks that activation left exactly one row per title.
        /// </summary>
        static string Setting(SPWeb web, string title)
        {
            SPListItem item = web.Lists[ListConstants.ConfigurationSettingList].Items.Cast<SPListItem>().Single(i => Equals(i[ListConstants.Title], title));
            return item[ListConstants.ConfigurationSettingList_Value] as string;
        }

        [Fact]
        public void PagesReadBackConnectionsLocatorsBaseMapsAndFiles()
        {
            SPSite site = NewSite();
            Activate(site);
            SPWeb web = site.RootWeb;
            // The framework's own configuration store supplies the expected locator and base map
            // values.
            ConfigurationStore defaults = new ConfigurationStoreProvider().GetConfigurationStore();

            // Single: activation provisions exactly one connection, matching the one the
            // connections provider returns.
            Connection connection = ConnectionsListHelper.GetAllConnections(web).Single();
            Connection expected = new ConnectionsProvider().GetConnections().Single();
            Assert.Equal(expected.Name, connection.Name);
            Assert.Equal(expected.Url, connection.Url);
            Assert.Equal(ConnectionType.ArcGisServer, connection.ConnectionType);

            LocatorInfo locator = LocatorsConfigListHelper.GetAvailableLocators(web).Single();
            Assert.Equal(defaults.Locators[0].Name, locator.Name);
            Assert.Equal(defaults.Locators[0].Url, locator.Url);
            Assert.True(locator.IsDefault);

            var baseMaps = BaseMapsConfigListHelper.GetBaseMaps(web);
            // Each base map is flattened to a pipe-joined string, so name, display name, URL,
            // thumbnail and type are all compared, in order.
            Assert.Equal(defaults.BaseMaps.Select(b => b.Name + "|" + b.DisplayName + "|" + b.Url + "|" + b.ThumbnailImage + "|" + b.BaseMapType),
                         baseMaps.Select(b => b.Name + "|" + b.DisplayName + "|" + b.Url + "|" + b.ThumbnailImage + "|" + b.BaseMapType));

            // Spaces in the library name come back encoded as %20 in the file path.
            Assert.Equal(site.Url + "/Esri%20Maps%20Configuration%20Files/DefaultTools.xml", ListHelperUtility.GetFilePath("DefaultTools.xml", "Esri Maps Configuration Files"));
            Assert.Equal(site.Url + "/Esri%20Maps%20Printing%20Files", PrintingDocumentsListHelper.GetLibraryUrl());
            // The setting is returned as the text "False", not a bool.
            Assert.Equal("False", WorkflowSettingsHelper.GetAllowSigninOverHttp());
        }

        [Fact]
        public void ActivatingAgainKeepsSettingsAndBacksUpAChangedFile()
        {
            SPSite site = NewSite();
            Activate(site);
            SPWeb web = site.RootWeb;
            // A user's change to a setting, which the second activation must leave alone.
            SPListItem bingKey = web.Lists[ListConstants.ConfigurationSettingList].Items.Cast<SPListItem>().Single(i => Equals(i[ListConstants.Title], "BingKey"));
            bingKey[ListConstants.ConfigurationSettingList_Value] = "my key";
            bingKey.Update();
            SPFolder library = web.GetFolder("Esri Maps Configuration Files");
            // DefaultTools.xml is overwritten with content of the test's own, so a backup can be
            // told apart from the restored default.
            library.Files.Add("DefaultTools.xml", System.Text.Encoding.UTF8.GetBytes("<ToolPanels><Mine /></ToolPanels>"), true);

            Activate(site);

            Assert.Equal("my key", Setting(web, "BingKey"));
            // After the second activation the tools file again equals the embedded default.
            Assert.Equal(new ToolsFile().Text, web.GetFileAsString("Esri Maps Configuration Files/DefaultTools.xml"));
            // The changed file survives as exactly one copy whose name starts with
            // DefaultTools_backup_ and ends with .xml.
            SPFile backup = library.Files.Cast<SPFile>().Single(f => f.Name.StartsWith("DefaultTools_backup_"));
            Assert.EndsWith(".xml", backup.Name);
            Assert.Equal("<ToolPanels><Mine /></ToolPanels>", web.GetFileAsString(backup.Url));
        }

        [Fact]
        public void ActivationMovesTheOldKeyAndProxyIntoTheSettings()
        {
            // This site is not activated first; the library and its two XML files stand for
            // settings kept in files rather than in the settings list.
            SPSite site = NewSite();
            SPWeb web = site.RootWeb;
            web.Lists.Add("Esri Maps Configuration Files", "", SPListTemplateType.DocumentLibrary);
            SPFolder old = web.GetFolder("Esri Maps Configuration Files");
            old.Files.Add("BingKey.xml", System.Text.Encoding.UTF8.GetBytes("<Settings><BingMapsAppId>old-key</BingMapsAppId></Settings>"), true);
            old.Files.Add("ArcGISOnline.xml", System.Text.Encoding.UTF8.GetBytes("<Configuration><ProxyServer>http://proxy.example/proxy.ashx</ProxyServer></Configuration>"), true);

            Activate(site);

            Assert.Equal("old-key", Setting(web, "BingKey"));
            Assert.Equal("http://proxy.example/proxy.ashx", Setting(web, "ArcGISProxy"));
            // BingKey.xml is removed once its key is moved; the test does not check
            // ArcGISOnline.xml.
            Assert.False(web.GetFile("Esri Maps Configuration Files/BingKey.xml").Exists);
        }

        // The framework's default tools configuration, as activation copies it.
        class ToolsFile
        {
            public string Text
            {
                get
                {
                    // Every get opens the embedded DefaultTools.xml from the assembly of
                    // ConfigurationProvider and reads it in full.
                    using (var reader = new System.IO.StreamReader(typeof(ConfigurationProvider).Assembly.GetManifestResourceStream("ESRI.ArcGIS.Mapping.Core.Embedded.DefaultTools.xml")))
                        return reader.ReadToEnd();
                }
            }
        }
    }
}
