// Tests of the wizard's startup parser with what 002's association form hands the plug-in: each value sits in a hidden
// input of the page and the init parameters name that input under the value's key.
namespace GeocodeWorkflowWizardTests
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Tests;
    using Xunit;
    using JsonSerializer = ESRI.ArcGIS.Mapping.Core.JsonSerializer;

    /// <summary>
    /// Checks the geocode workflow wizard's StartupArgumentParser twice: once with every value the
    /// association form writes, and once with some values left empty or given JSON that cannot be
    /// read.
    /// </summary>
    public class StartupArgumentParserTests
    {
        /// <summary>
        /// Builds the values under the keys the association form uses. Plain strings go in
        /// unchanged. The store, user, field list, association data and location configuration go
        /// in as JSON made with the same JsonSerializer, and the parser is expected to read them
        /// back. Each call returns a fresh dictionary, so a test can change entries without
        /// touching the other test.
        /// </summary>
        static Dictionary<string, string> associationFormValues()
        {
            return new Dictionary<string, string>
            {
                { "SiteUrl", "http://127.0.0.1/sites/geo" },
                { "RootSiteUrl", "http://127.0.0.1" },
                { "SiteName", "Geo" },
                { "SharePointServerVersion", "SP2010" },
                { "StartupConfigurationStoreFileUrl", "http://127.0.0.1/Esri Maps Configuration Files/LocateWorkflow.xml" },
                { "HiddenFieldClientID", "ctl00_hdnAssociationData" },
                { "HiddenLocationFieldConfigurationsFieldClientID", "ctl00_hdnLocationFieldConfiguration" },
                { "OkButtonClientID", "ctl00_btnOk" },
                { "CancelButtonClientID", "ctl00_btnCancel" },
                { "ConfigurationStore", JsonSerializer.Serialize(new ConfigurationStore { ArcGISConnection = "http://127.0.0.1/portal", ArcGISProxy = "http://127.0.0.1/proxy.ashx" }) },
                { "LoggedInUser", JsonSerializer.Serialize(new UserEntity { LoginName = @"GEO\ann", Email = "ann@example.org" }) },
                { "Fields", JsonSerializer.Serialize(new List<FieldInfo> { new FieldInfo { Name = "-None-", DisplayName = "-None-" }, new FieldInfo { Name = "Addr", DisplayName = "Address" } }) },
                { "GeocodeWorkflowAssociationData", JsonSerializer.Serialize(new GeocodeWorkflowAssociationData { Title = "Review" }) },
                { "LocationFieldConfiguration", JsonSerializer.Serialize(new LocationFieldConfiguration()) },
            };
        }

        [Fact]
        public void ReadsTheValuesTheAssociationFormWrites()
        {
            var parser = new StartupArgumentParser();
            // Render stores each value in its own page input and returns key-to-input-ID pairs.
            // Parse must therefore look up each input and read its value; the init parameters do
            // not carry the values themselves.
            parser.Parse(HiddenFieldPage.Render(associationFormValues()));

            Assert.Equal("http://127.0.0.1/sites/geo", parser.SiteUrl);
            Assert.Equal("http://127.0.0.1", parser.RootSiteUrl);
            Assert.Equal("http://127.0.0.1/Esri Maps Configuration Files/LocateWorkflow.xml", parser.StartupConfigurationStoreFileUrl);
            Assert.Equal("http://127.0.0.1/portal", parser.ConfigurationStore.ArcGISConnection);
            // The "-None-" entry stays first, so the parser is expected to keep the serialized
            // order of the list.
            Assert.Equal(new[] { "-None-", "Addr" }, parser.Fields.ConvertAll(f => f.Name));
            Assert.Equal("Review", parser.GeocodeWorkflowAssociationData.Title);
            Assert.NotNull(parser.LocationFieldConfiguration);
            Assert.Equal(@"GEO\ann", parser.LoggedInUser.LoginName);
            Assert.Equal("ctl00_hdnAssociationData", parser.HiddenFieldClientID);
            Assert.Equal("ctl00_hdnLocationFieldConfiguration", parser.HiddenLocationFieldConfigurationFieldClientID);
            Assert.Equal("ctl00_btnOk", parser.OkButtonClientID);
            Assert.Equal("ctl00_btnCancel", parser.CancelButtonClientID);
            // No IsSandbox key is written in this set, so the parser is expected to default it to
            // false.
            Assert.False(parser.IsSandbox);
        }

        [Fact]
        public void EmptyValuesStayUnsetAndUnreadableConfigurationsBecomeEmptyOnes()
        {
            var values = associationFormValues();
            // Empty strings replace the JSON of the field list and the user, which tests the
            // empty-input case and not the unreadable one.
            foreach (string key in new[] { "Fields", "LoggedInUser" })
                values[key] = "";
            // Both strings are cut-off JSON, one for an object and one for an array, so
            // deserialization fails for each.
            values["LocationFieldConfiguration"] = "{not json";
            values["GeocodeWorkflowAssociationData"] = "[";
            values["IsSandbox"] = "True";
            var parser = new StartupArgumentParser();
            parser.Parse(HiddenFieldPage.Render(values));

            // An empty value is expected to leave the property null rather than give an empty
            // object.
            Assert.Null(parser.Fields);
            Assert.Null(parser.LoggedInUser);
            // Unreadable JSON behaves differently from empty JSON: the parser is expected to
            // supply a new default object. The location configuration has no LocatorInfo, and the
            // association data has InitiateWorkflowOnFinish true, which this test treats as that
            // type's default.
            Assert.NotNull(parser.LocationFieldConfiguration);
            Assert.Null(parser.LocationFieldConfiguration.LocatorInfo);
            Assert.True(parser.GeocodeWorkflowAssociationData.InitiateWorkflowOnFinish);
            // The string "True" is expected to turn the flag on.
            Assert.True(parser.IsSandbox);
        }
    }
}
