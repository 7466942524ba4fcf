// Tests of the location column editor: its startup parser with the editor's keys (each value in a hidden input named by
// the init parameters).
namespace LocationOnMapEditorTests
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.Sharepoint.Client.LocationOnMapEditor;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Tests;
    using Xunit;

    /// <summary>
    /// Checks that the location column editor's StartupArgumentParser reads the editor's keys,
    /// which include validation and message fields the other parsers do not have.
    /// </summary>
    public class LocationOnMapEditorTests
    {
        /// <summary>
        /// The configuration carries a nested coordinate mapping, so the test also checks that
        /// nested objects survive the JSON round trip.
        /// </summary>
        static Dictionary<string, string> editorValues()
        {
            var configuration = new LocationFieldConfiguration();
            configuration.CoordinateFieldsMapping = new CoordinateFieldsMapping { XCoordinateFieldName = "Lon", YCoordinateFieldName = "Lat" };
            // The flags are written as lower-case "false", and the field list and stores are
            // written as JSON.
            return new Dictionary<string, string>
            {
                { "SiteUrl", "http://127.0.0.1/sites/geo" },
                { "RootSiteUrl", "http://127.0.0.1" },
                { "LocationFieldConfiguration", JsonSerializer.Serialize(configuration) },
                { "Fields", JsonSerializer.Serialize(new List<FieldInfo> { new FieldInfo { Name = "Lon", DisplayName = "Longitude" } }) },
                { "StartupConfigurationStoreFileUrl", "http://127.0.0.1/config.xml" },
                { "HiddenLocationFieldConfigurationsFieldClientID", "ctl00_hdnConfig" },
                { "HiddenValidationFailedFieldClientID", "ctl00_hdnFailed" },
                { "DisabledMessage", "Disabled" },
                { "SiteColumenNotApplicableMessage", "Not applicable" },
                { "IsEnabled", "false" },
                { "IsSiteColumnApplicable", "false" },
                { "IsAddingSiteColumn", "false" },
                { "ConfigurationStore", JsonSerializer.Serialize(new ConfigurationStore { ArcGISConnection = "http://127.0.0.1/portal" }) },
            };
        }

        [Fact]
        public void ParserReadsTheEditorsValues()
        {
            var parser = new StartupArgumentParser();
            // The values pass through page inputs, as they do for the other parsers.
            parser.Parse(HiddenFieldPage.Render(editorValues()));

            Assert.Equal("http://127.0.0.1/sites/geo", parser.SiteUrl);
            // The Y column name comes from the nested CoordinateFieldsMapping, so it is present
            // only if the nested object was deserialized.
            Assert.Equal("Lat", parser.LocationFieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName);
            // The field list is expected to keep its DisplayName, not only its Name.
            Assert.Equal("Longitude", parser.Fields[0].DisplayName);
            Assert.Equal("http://127.0.0.1/config.xml", parser.StartupConfigurationStoreFileUrl);
            Assert.Equal("ctl00_hdnConfig", parser.HiddenLocationFieldConfigurationFieldClientID);
            Assert.Equal("ctl00_hdnFailed", parser.HiddenValidationFailedFieldClientID);
            Assert.Equal("Disabled", parser.DisabledMessage);
            Assert.Equal("Not applicable", parser.SiteColumenNotApplicableMessage);
            // Lower-case "false" is expected to parse as false for each of the three flags.
            Assert.False(parser.IsEnabled);
            Assert.False(parser.IsSiteColumnApplicable);
            Assert.False(parser.IsAddingSiteColumn);
            Assert.Equal("http://127.0.0.1/portal", parser.ConfigurationStore.ArcGISConnection);
        }
    }
}
