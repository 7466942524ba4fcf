// Tests of the stored sign-in credentials: encrypted in the settings list on a Foundation farm, and kept as a
// group target application in the Secure Store on a Server farm, each read back per site and permission level.
namespace CoreTests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
    using Microsoft.Office.SecureStoreService.Server;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    [Collection("In-memory farm")]
    public class CredentialsTests
    {
        static readonly string[] UserFields = { "UserName", "Password", "ArcGISConnection", "AutoSignGuest" };

        // The store the credentials manager picks for the farm's edition.
        static IStoreProvider Storage(string className)
        {
            return (IStoreProvider)Activator.CreateInstance(typeof(CredentialsManager).Assembly.GetType("ESRI.ArcGIS.Mapping.SharePoint.Core.Security." + className), true);
        }

        static SPSite ActivatedSite()
        {
            SPSite site = FeatureActivationTests.NewSite();
            FeatureActivationTests.Activate(site);
            return site;
        }

        static Dictionary<string, string> Credentials(string password)
        {
            return new Dictionary<string, string> { { "UserName", "maps" }, { "Password", password }, { "ArcGISConnection", "http://www.arcgis.com" }, { "AutoSignGuest", "true" } };
        }

        static void SetPortal(SPSite site, string url)
        {
            SPListItem item = site.RootWeb.Lists[ListConstants.ConfigurationSettingList].Items.Cast<SPListItem>().Single(i => Equals(i[ListConstants.Title], "ArcGISConnection"));
            item[ListConstants.ConfigurationSettingList_Value] = url;
            item.Update();
        }

        [Fact]
        public void FoundationKeepsCredentialsEncryptedInTheSettingsList()
        {
            SPSite site = ActivatedSite();
            IStoreProvider storage = Storage("ConfigSettingsListPropertyStorage");

            storage.SetCredentials(site, Credentials("s3cret"), PermissionsLevel.Workflow);

            string stored = site.RootWeb.Lists[ListConstants.ConfigurationSettingList].RootFolder.Properties[SPConstants.ConfigSettingsListPropertyAppName] as string;
            Assert.DoesNotContain("s3cret", stored);
            Dictionary<string, string> read = storage.GetCredentials(site, UserFields, PermissionsLevel.Workflow);
            Assert.Equal("maps", read["UserName"]);
            Assert.Equal("s3cret", read["Password"]);
            Assert.Empty(storage.GetCredentials(site, UserFields, PermissionsLevel.AppLogin));

            // Credentials saved for one portal are not handed out once the site points at another.
            SetPortal(site, "https://portal.example/arcgis");
            Assert.Null(storage.GetCredentials(site, UserFields, PermissionsLevel.Workflow));

            storage.DeleteCredentials(site, PermissionsLevel.Workflow);
            Assert.Empty(storage.GetCredentials(site, UserFields, PermissionsLevel.Workflow));
        }

        [Fact]
        public void ServerKeepsCredentialsInTheSecureStore()
        {
            SPSite site = ActivatedSite();
            SecureStoreService secureStore = SPFarm.Local.Services.GetValue<SecureStoreService>(string.Empty);
            bool added = secureStore == null;
            if (added)
                SPFarm.Local.Services.Add(secureStore = new SecureStoreService());
            try
            {
                IStoreProvider storage = Storage("SecureStoreServiceStorage");

                storage.SetCredentials(site, Credentials("s3cret"), PermissionsLevel.Workflow);

                string applicationId = TargetApplicationsManager.GetTargetApplicationIdBySite(site, PermissionsLevel.Workflow);
                Assert.Equal("Esri Maps Locate Workflow (www.arcgis.com)", applicationId);
                Assert.NotNull(secureStore.GetApplication(applicationId));
                Dictionary<string, string> read = storage.GetCredentials(site, UserFields, PermissionsLevel.Workflow);
                Assert.Equal("maps", read["UserName"]);
                Assert.Equal("s3cret", read["Password"]);

                // Saving other fields replaces the application with one holding just those.
                storage.SetCredentials(site, new Dictionary<string, string> { { "UserName", "app owner" }, { "AppId", "id1" }, { "AppSecret", "secret2" }, { "ArcGISConnection", "http://www.arcgis.com" }, { "AutoSignGuest", "false" } }, PermissionsLevel.Workflow);
                Assert.Equal(new[] { "UserName", "AppId", "AppSecret", "ArcGISConnection", "AutoSignGuest" }, secureStore.GetApplicationFields(applicationId).Select(f => f.Name));
                Assert.Equal("secret2", storage.GetCredentials(site, new[] { "UserName", "AppId", "AppSecret" }, PermissionsLevel.Workflow)["AppSecret"]);

                storage.DeleteCredentials(site, PermissionsLevel.Workflow);
                Assert.Empty(storage.GetCredentials(site, UserFields, PermissionsLevel.Workflow));
            }
            finally
            {
                if (added)
                    SPFarm.Local.Services.Remove(secureStore);
            }
        }
    }
}
