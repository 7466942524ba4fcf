// Tests of the Location field's settings control: a list keeps a single Location column.
using System;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Tests.WebParts
{
    public class LocationOnMapCustomFieldEditorControlTests
    {
        [Fact]
        public void SavingASecondLocationColumn_GoesToTheErrorPage()
        {
            SPWeb web = SPFarm.Local.CreateSite("http://localhost/sites/editor" + Guid.NewGuid().ToString("N")).RootWeb;
            SPFarm.Local.RegisterFieldType(SPConstants.LocationOnMapCustomFieldTypeName, typeof(LocationOnMapCustomField));
            SPList list = web.Lists[web.Lists.Add("Stores", "", SPListTemplateType.GenericList)];
            list.Fields.Add(list.Fields.CreateNewField(SPConstants.LocationOnMapCustomFieldTypeName, ListConstants.LocationOnMapDisplayName));
            SPField second = list.Fields.CreateNewField(SPConstants.LocationOnMapCustomFieldTypeName, "Second Location");

            var error = Assert.Throws<SPException>(() => new LocationOnMapCustomFieldEditorControl().OnSaveChange(second, true));

            Assert.Equal(ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.SingleLocationColumnMessage, error.Message);
        }
    }
}
