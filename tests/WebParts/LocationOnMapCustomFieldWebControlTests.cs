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
    /// <summary>
    /// Each test gets its own site collection from renderField. The tests share the farm's
    /// field-type registration and the static SPContext.Current, which every call overwrites.
    /// </summary>
    public class LocationOnMapCustomFieldWebControlTests
    {
        /// <summary>
        /// Renders the Location field's control, as the list form creates it, for an item of a new list.
        /// </summary>
        private static XElement renderField(SPControlMode mode, SPRibbon ribbon, out SPWeb web)
        {
            // A GUID in "N" format (32 hex digits, no dashes) makes each site URL unique, so
            // repeated calls in one farm never reuse a site.
            web = SPFarm.Local.CreateSite("http://localhost/sites/field" + Guid.NewGuid().ToString("N")).RootWeb;
            // The type name must be registered before CreateNewField can build a
            // LocationOnMapCustomField for it.
            SPFarm.Local.RegisterFieldType(SPConstants.LocationOnMapCustomFieldTypeName, typeof(LocationOnMapCustomField));
            SPList list = web.Lists[web.Lists.Add("Stores", "", SPListTemplateType.GenericList)];
            var newField = (LocationOnMapCustomField)list.Fields.CreateNewField(SPConstants.LocationOnMapCustomFieldTypeName, ListConstants.LocationOnMapDisplayName);
            newField.SetConfiguration(JsonSerializer.Serialize(new LocationFieldConfiguration { GeometryServiceUrl = "http://localhost/Geometry" }));
            list.Fields.Add(newField);
            // The field is read back from the list by type name, so the control comes from the
            // instance the list holds rather than the object built above.
            var field = (LocationOnMapCustomField)SharepointUtils.GetFirstFieldOfTypeName(list, SPConstants.LocationOnMapCustomFieldTypeName);
            SPListItem item = list.Items.Add();
            item["Title"] = "380 New York St";
            // The column value is raw JSON text; the edit-form test expects exactly this string to
            // reach the plugin unchanged.
            item[field.InternalName] = "{\"LastGeocodedAddress\":\"380 New York St\"}";
            item.Update();
            // The rendering control takes its list and item from the current context, so this must
            // be set before FieldRenderingControl is read.
            SPContext.Current = new SPContext(web) { List = list, ListItem = item };

            // The form page, whose master page holds the ribbon (rendered here outside its render phase, which event validation checks).
            var page = new Page { EnableEventValidation = false };
            // The control finds the ribbon in Page.Items under the SPRibbon type; callers pass
            // their own instance so they can inspect what the control adds.
            page.Items[typeof(SPRibbon)] = ribbon;
            BaseFieldControl control = field.FieldRenderingControl;
            control.ControlMode = mode;
            page.Controls.Add(control);
            // OnPreRender is protected, so reflection calls it directly. Calling it before
            // RenderControl, with no full page lifecycle, is what makes the edit-mode control add
            // its ribbon group and write its script, as the ribbon test checks.
            typeof(Control).GetMethod("OnPreRender", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            var writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            // The control writes several sibling elements, so they are wrapped in one root before
            // parsing. Parsing also fails if the markup is not well-formed XML.
            return XElement.Parse("<form>" + writer + "</form>");
        }

        [Fact]
        public void EditForm_HostsTheLocationAppWithTheItemTheFieldAndTheColumnValue()
        {
            SPWeb web;
            XElement rendered = renderField(SPControlMode.Edit, new SPRibbon(), out web);

            // ToDictionary throws on a repeated key, so this line also requires every input id on
            // the form to be unique.
            var inputs = rendered.Descendants("input").ToDictionary(i => (string)i.Attribute("id"), i => (string)i.Attribute("value"));
            XElement plugin = rendered.Descendants("object").Single();
            string initParams = (string)plugin.Elements("param").Single(p => (string)p.Attribute("name") == "initParams").Attribute("value");
            // initParams has the form "Key=inputId,Key=inputId". Each pair is split on '=' and its
            // id is looked up among the inputs, so "SiteUrl=x1" yields the value of input x1. An
            // id with no matching input throws KeyNotFoundException.
            var values = initParams.Split(',').Select(p => p.Split('=')).ToDictionary(p => p[0], p => inputs[p[1]]);

            Assert.EndsWith("/xap/ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.xap", (string)plugin.Elements("param").Single(p => (string)p.Attribute("name") == "source").Attribute("value"));
            Assert.Equal("True", values["IsEditMode"]);
            Assert.Equal(web.Url, values["SiteUrl"]);
            Assert.Equal("{\"LastGeocodedAddress\":\"380 New York St\"}", values["LocationOnMapColumnValue"]);
            Assert.Equal("http://localhost/Geometry", JsonSerializer.Deserialize<LocationFieldConfiguration>(values["LocationFieldConfiguration"]).GeometryServiceUrl);
            Assert.Equal("380 New York St", JsonSerializer.Deserialize<SharePointListItem>(values["SharePointListItem"]).Attributes["Title"]);
            // These two values are client ids themselves; the check is only that an input with
            // each id exists.
            Assert.True(inputs.ContainsKey(values["HiddenFieldClientId"]));
            Assert.True(inputs.ContainsKey(values["CloseAssociatedTaskHiddenFieldClientId"]));
            Assert.NotNull(JsonSerializer.Deserialize<ConfigurationStore>(values["ConfigurationStore"]));
        }

        [Fact]
        public void EditForm_PutsTheLocationGroupOnTheRibbonAndWritesItsPageComponentForThePlugin()
        {
            var ribbon = new SPRibbon();
            SPWeb web;
            XElement rendered = renderField(SPControlMode.Edit, ribbon, out web);

            // The contextual group arrives as one data extension under
            // "Ribbon.ContextualTabs._children"; Single fails if it is added twice or not at all.
            XElement group = XElement.Parse(ribbon.DataExtensions.Single(e => e.Key == "Ribbon.ContextualTabs._children").Value.OuterXml);
            const string prefix = "ESRI.ArcGIS.Mapping.SharePoint.LocationField.";
            var controls = group.Descendants("Controls").Elements().ToDictionary(c => (string)c.Attribute("Id"), c => c);
            // Both sides are sorted, so only the set of four commands matters, not the order of
            // controls in the group.
            Assert.Equal(new[] { "ToggleFullScreen", "SelectLocation", "FixLocation", "UpdateLocation" }.Select(c => prefix + "Commands." + c).OrderBy(c => c),
                controls.Values.Select(c => (string)c.Attribute("Command")).OrderBy(c => c));
            Assert.Equal("ToggleButton", controls[prefix + "Controls.FixLocation"].Name.LocalName);
            // Every attribute must hold resolved text, not a resource token.
            Assert.All(group.DescendantsAndSelf().Attributes(), a => Assert.DoesNotContain("$Resources:", a.Value));
            string template = (string)group.Descendants("Group").Single().Attribute("Template");
            // The group's Template id must also be registered as a template extension; without it
            // the ribbon has no layout for the group.
            Assert.Contains(ribbon.DataExtensions, e => e.Key == "Ribbon.Templates._children" && e.Value.Attributes["Id"].Value == template);
            Assert.Contains((string)group.Element("Tab").Attribute("Id"), ribbon.AvailableTabs);
            Assert.Contains((string)group.Attribute("Id"), ribbon.VisibleContextualGroups);

            string plugin = (string)rendered.Descendants("object").Single().Attribute("id");
            string script = rendered.Elements("script").Single().Value;
            Assert.Contains("SP.SOD.registerSod(\"ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.js\", \"WebResource.axd?d=", script);
            // The page component is created with the object element's id, which ties the script to
            // this plugin.
            Assert.Contains("ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.create(\"" + plugin + "\")", script);
        }

        [Fact]
        public void DisplayForm_PutsNoGroupOnTheRibbonAndWritesNoPageComponent()
        {
            var ribbon = new SPRibbon();
            SPWeb web;
            XElement rendered = renderField(SPControlMode.Display, ribbon, out web);

            // In display mode nothing is added to the ribbon and no script is written, even though
            // a ribbon is present on the page.
            Assert.Empty(ribbon.DataExtensions);
            Assert.Empty(rendered.Elements("script"));
        }
    }
}
