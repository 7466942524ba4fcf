// Tests of the Location field's form control: the location-on-map application it hosts and the values it hands it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Xml.Linq;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace Tests.WebParts
{
    public class LocationOnMapCustomFieldWebControlTests
    {
        [Fact]
        public void EditForm_HostsTheLocationAppWithTheItemTheFieldAndTheColumnValue()
        {
            SPWeb web = SPFarm.Local.CreateSite("http://localhost/sites/field" + Guid.NewGuid().ToString("N")).RootWeb;
            SPFarm.Local.RegisterFieldType(SPConstants.LocationOnMapCustomFieldTypeName, typeof(LocationOnMapCustomField));
            SPList list = web.Lists[web.Lists.Add("Stores", "", SPListTemplateType.GenericList)];
            var newField = (LocationOnMapCustomField)list.Fields.CreateNewField(SPConstants.LocationOnMapCustomFieldTypeName, ListConstants.LocationOnMapDisplayName);
            newField.SetConfiguration(JsonSerializer.Serialize(new LocationFieldConfiguration { GeometryServiceUrl = "http://localhost/Geometry" }));
            list.Fields.Add(newField);
            var field = (LocationOnMapCustomField)SharepointUtils.GetFirstFieldOfTypeName(list, SPConstants.LocationOnMapCustomFieldTypeName);
            SPListItem item = list.Items.Add();
            item["Title"] = "380 New York St";
            item[field.InternalName] = "{\"LastGeocodedAddress\":\"380 New York St\"}";
            item.Update();
            SPContext.Current = new SPContext(web) { List = list, ListItem = item };

            BaseFieldControl control = field.FieldRenderingControl;
            control.ControlMode = SPControlMode.Edit;
            typeof(Control).GetMethod("OnPreRender", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            var writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            XElement rendered = XElement.Parse("<form>" + writer + "</form>");

            var inputs = rendered.Descendants("input").ToDictionary(i => (string)i.Attribute("id"), i => (string)i.Attribute("value"));
            XElement plugin = rendered.Descendants("object").Single();
            string initParams = (string)plugin.Elements("param").Single(p => (string)p.Attribute("name") == "initParams").Attribute("value");
            var values = initParams.Split(',').Select(p => p.Split('=')).ToDictionary(p => p[0], p => inputs[p[1]]);

            Assert.EndsWith("/xap/ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.xap", (string)plugin.Elements("param").Single(p => (string)p.Attribute("name") == "source").Attribute("value"));
            Assert.Equal("True", values["IsEditMode"]);
            Assert.Equal(web.Url, values["SiteUrl"]);
            Assert.Equal("{\"LastGeocodedAddress\":\"380 New York St\"}", values["LocationOnMapColumnValue"]);
            Assert.Equal("http://localhost/Geometry", JsonSerializer.Deserialize<LocationFieldConfiguration>(values["LocationFieldConfiguration"]).GeometryServiceUrl);
            Assert.Equal("380 New York St", JsonSerializer.Deserialize<SharePointListItem>(values["SharePointListItem"]).Attributes["Title"]);
            Assert.True(inputs.ContainsKey(values["HiddenFieldClientId"]));
            Assert.True(inputs.ContainsKey(values["CloseAssociatedTaskHiddenFieldClientId"]));
            Assert.NotNull(JsonSerializer.Deserialize<ConfigurationStore>(values["ConfigurationStore"]));
        }
    }
}
