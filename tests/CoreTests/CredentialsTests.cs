// Tests of the stored sign-in credentials as the settings pages and token generators reach them (CredentialsManager):
// on a farm without the Secure Store they are kept encrypted in the settings list, per permission level, and are not
// handed out once the site points at another portal. The host test stores and reads them through the settings page.
namespace CoreTests
{
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
    using Microsoft.SharePoint;
    using Xunit;

    [Collection("In-memory farm")]
    public class CredentialsTests
    {
        static readonly string[] UserFields = { "UserName", "Password", "ArcGISConnection", "AutoSignGuest" };

        internal static SPSite ActivatedSite()
        {
            SPSite site = FeatureActivationTests.NewSite();
            FeatureActivationTests.Activate(site);
            return site;
        }

        internal static void SetPortal(SPSite site, string url)
        {
            SPListItem item = site.RootWeb.Lists[ListConstants.ConfigurationSettingList].Items.Cast<SPListItem>().Single(i => Equals(i[ListConstants.Title], "ArcGISConnection"));
            item[ListConstants.ConfigurationSettingList_Value] = url;
            item.Update();
        }

        [Fact]
        public void CredentialsAreKeptEncryptedPerLevelAndOnlyForTheirPortal()
        {
            SPSite site = ActivatedSite();
            Assert.True(CredentialsManager.IsFoundation);

            CredentialsManager.SetCredentials(site, new Dictionary<string, string> { { "UserName", "maps" }, { "Password", "s3cret" }, { "ArcGISConnection", "http://www.arcgis.com" }, { "AutoSignGuest", "true" } }, PermissionsLevel.Workflow);

            string stored = site.RootWeb.Lists[ListConstants.ConfigurationSettingList].RootFolder.Properties[SPConstants.ConfigSettingsListPropertyAppName] as string;
            Assert.DoesNotContain("s3cret", stored);
            Assert.Equal("s3cret", CredentialsManager.GetCredentials(site, UserFields, PermissionsLevel.Workflow)["Password"]);
            Assert.Empty(CredentialsManager.GetCredentials(site, UserFields, PermissionsLevel.AppLogin));

            // Credentials saved for one portal are not handed out once the site points at another.
            SetPortal(site, "https://portal.example/arcgis");
            Assert.Null(CredentialsManager.GetCredentials(site, UserFields, PermissionsLevel.Workflow));

            CredentialsManager.DeleteCredentials(site, PermissionsLevel.Workflow);
            Assert.Empty(CredentialsManager.GetCredentials(site, UserFields, PermissionsLevel.Workflow));
        }
    }
}
