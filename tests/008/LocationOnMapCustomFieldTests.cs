// Tests of the Location field type: the configuration it keeps in its schema.
using System;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Tests.WebParts
{
    public class LocationOnMapCustomFieldTests
    {
        [Fact]
        public void SettingTheConfiguration_ReplacesTheOneTheFieldReadBefore()
        {
            SPWeb web = SPFarm.Local.CreateSite("http://localhost/sites/location" + Guid.NewGuid().ToString("N")).RootWeb;
            SPFarm.Local.RegisterFieldType(SPConstants.LocationOnMapCustomFieldTypeName, typeof(LocationOnMapCustomField));
            SPList list = web.Lists[web.Lists.Add("Stores", "", SPListTemplateType.GenericList)];
            var field = (LocationOnMapCustomField)list.Fields.CreateNewField(SPConstants.LocationOnMapCustomFieldTypeName, ListConstants.LocationOnMapDisplayName);

            field.LocationFieldConfiguration = new LocationFieldConfiguration { GeometryServiceUrl = "http://first.test/Geometry" };
            Assert.Equal("http://first.test/Geometry", field.LocationFieldConfiguration.GeometryServiceUrl);
            field.LocationFieldConfiguration = new LocationFieldConfiguration { GeometryServiceUrl = "http://second.test/Geometry" };

            Assert.Equal("http://second.test/Geometry", field.LocationFieldConfiguration.GeometryServiceUrl);
        }
    }
}
