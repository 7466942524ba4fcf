// Tests of the location field's configuration as it travels as JSON between the association form and the apps.
namespace CoreTests
{
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Xunit;

    public class LocationFieldConfigurationTests
    {
        [Fact]
        public void WorkflowOptionsTravelWithTheConfiguration()
        {
            var configuration = new LocationFieldConfiguration();
            configuration.WorkflowOptions.AutoStartOnUpdate = true;

            string json = JsonSerializer.Serialize(configuration);

            Assert.True(JsonSerializer.Deserialize<LocationFieldConfiguration>(json).WorkflowOptions.AutoStartOnUpdate);
        }
    }
}
