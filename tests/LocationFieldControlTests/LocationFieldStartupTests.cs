// Tests of the Location field control's startup: the values its host hands over (each in a hidden input named
// by the init parameters), read by the control's parser.
namespace LocationFieldControlTests
{
    using System;
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Tests;
    using Xunit;

    /// <summary>
    /// Checks that the Location field control's StartupArgumentParser reads the values its host
    /// writes. The key names differ from the other parsers' keys, for example "HiddenFieldClientId"
    /// with a lower-case "d" and "TaskListId".
    /// </summary>
    public class LocationFieldStartupTests
    {
        [Fact]
        public void Parser_ReadsTheFieldControlsValues()
        {
            // A fresh GUID lets the test compare the parsed list ID exactly with what was written.
            var taskListId = Guid.NewGuid();
            var formElements = new List<FormUIElement> { new FormUIElement { ClientID = "ctl00_City", FieldName = "City", Type = "TextField" } };
            // Booleans are written in two spellings, "True" and "TRUE". The form elements and
            // configuration store go in as JSON, and the column value is empty.
            var values = new Dictionary<string, string>
            {
                { "SiteUrl", "http://sp.example.invalid/sites/maps" },
                { "RootSiteUrl", "http://sp.example.invalid" },
                { "WebApplicationUrl", "http://sp.example.invalid" },
                { "SharePointServerVersion", "2013" },
                { "IsEditMode", "True" },
                { "StartupConfigurationFileUrl", "http://sp.example.invalid/Esri Maps Configuration Files/Map.xml" },
                { "LocationFieldConfiguration", JsonSerializer.Serialize(new LocationFieldConfiguration { MapWidth = 400 }) },
                { "LocationOnMapColumnValue", "" },
                { "HiddenFieldClientId", "ctl00_Location_Value" },
                { "CloseAssociatedTaskHiddenFieldClientId", "ctl00_Location_CloseTask" },
                { "FormUIElements", JsonSerializer.Serialize(formElements) },
                { "TaskListId", taskListId.ToString() },
                { "IsAssociatedTaskItemComplete", "TRUE" },
                { "ConfigurationStore", JsonSerializer.Serialize(new ConfigurationStore { GeometryService = "http://gis.example.invalid/Geometry" }) },
            };

            var parser = new StartupArgumentParser();
            // Each value reaches the parser only through the page input that Render names under
            // the value's key.
            parser.Parse(HiddenFieldPage.Render(values));

            Assert.Equal("http://sp.example.invalid/sites/maps", parser.SiteUrl);
            Assert.True(parser.IsEditMode);
            Assert.Equal(400, parser.LocationFieldConfiguration.MapWidth);
            Assert.Equal("ctl00_Location_Value", parser.HiddenFieldClientId);
            Assert.Equal("City", Assert.Single(parser.FormUIElements).FieldName);
            // The string written under "TaskListId" is expected back as a Guid in
            // AssociatedTaskListId, which is a property of another name.
            Assert.Equal(taskListId, parser.AssociatedTaskListId);
            // "TRUE" in capitals is expected to read as true, so the boolean parse must not depend
            // on case.
            Assert.True(parser.IsAssociatedTaskItemComplete);
            Assert.Equal("http://gis.example.invalid/Geometry", parser.ConfigurationStore.GeometryService);
            // An empty column value still gives one to write the location into.
            Assert.NotNull(parser.LocationOnMapColumnValue);
            // No list item key is written, so SharePointListItem is expected to stay null.
            Assert.Null(parser.SharePointListItem);
        }
    }
}
