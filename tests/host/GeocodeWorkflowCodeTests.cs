// The geocode workflow's own code (WF3 does not run here): the Location column of a list item is geocoded against a
// locator served on loopback, as the workflow does on activation, and the item gets the candidates and coordinates.
namespace HostTests
{
    using System;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using PlaceNameLookupTests;
    using Xunit;

    /// <summary>
    /// A local HTTP server plays the locator, and the test checks both the request it receives and
    /// what is written to the item.
    /// </summary>
    public class GeocodeWorkflowCodeTests
    {
        /// <summary>
        /// The second street holds '#' and '&amp;', which must be escaped in the query. After
        /// unescaping, the whole street must still follow "Address=".
        /// </summary>
        [Theory]
        [InlineData("380 New York St")]
        [InlineData("380 New York St #4 & Co")]
        public void GeocodesTheItemAgainstTheLocator(string street)
        {
            // Canned answer with one candidate in wkid 4326 at x -117.195, y 34.057, score 98.
            const string answer = "{\"spatialReference\":{\"wkid\":4326},\"candidates\":[{\"address\":\"380 New York St, Redlands\",\"location\":{\"x\":-117.195,\"y\":34.057},\"score\":98,\"attributes\":{}}]}";
            using (var locator = new LocalHttpServer(request => Tuple.Create(200, answer)))
            {
                // Reset clears earlier sites and field-type registrations, so a site at the same
                // root URL can be created again in each run.
                SPFarm.Reset();
                SPFarm.Local.RegisterFieldType("ESRI.ArcGIS.Mapping.SharePoint.Location", typeof(LocationOnMapCustomField));
                SPSite site = SPFarm.Local.CreateSite("http://localhost");
                SPContext.Current = new SPContext(site.RootWeb);
                SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add("Stores", string.Empty, SPListTemplateType.GenericList)];
                list.Fields.Add("Street", SPFieldType.Text, false);
                // The association form creates the coordinate columns before the workflow runs.
                list.Fields.Add("ShapeX", SPFieldType.Number, false);
                // Without these number columns there is nowhere to write the mapped coordinates.
                list.Fields.Add("ShapeY", SPFieldType.Number, false);
                var field = (LocationOnMapCustomField)list.Fields.CreateNewField("ESRI.ArcGIS.Mapping.SharePoint.Location", "Place");
                list.Fields.Add(field);
                var configuration = new LocationFieldConfiguration
                {
                    AddressFieldsMapping = new AddressFieldsMappingCollection { { "Address", "Street" } },
                    CoordinateFieldsMapping = new CoordinateFieldsMapping { XCoordinateFieldName = "ShapeX", YCoordinateFieldName = "ShapeY" },
                    LocatorInfo = new LocatorInfo { Url = locator.BaseUrl + "/GeocodeServer" }
                };
                // The field is re-read from the list before SetConfiguration and Update, so the
                // configuration is saved on the field the list holds.
                field = (LocationOnMapCustomField)SharepointUtils.GetFirstFieldOfTypeName(list, "ESRI.ArcGIS.Mapping.SharePoint.Location");
                field.SetConfiguration(JsonSerializer.Serialize(configuration));
                field.Update();
                SPListItem item = list.Items.Add();
                item["Street"] = street;
                item.Update();

                int candidates;
                string address;
                // The configuration is passed directly. The street is read through the Address
                // mapping and sent to LocatorInfo.Url; out values give the candidate count and the
                // address used.
                LocationOnMapColumnValue value = new SharePointListItemGeocoder().GeocodeListItem(item, configuration, out candidates, out address);

                Assert.Equal(1, candidates);
                Assert.Equal(street, address);
                Assert.Contains("Address=" + street, Uri.UnescapeDataString(locator.Requests[0].Query));
                Assert.Equal(-117.195, value.SelectedCandidate.Location.X, 3);
                // Through CoordinateFieldsMapping the selected candidate's x lands in ShapeX; it
                // is compared to three decimals.
                Assert.Equal(-117.195, Convert.ToDouble(item["ShapeX"]), 3);
                // The Location column, read by field id, holds the stored value text, which
                // includes the candidate's full address.
                Assert.Contains("380 New York St, Redlands", (string)item[field.Id]);
            }
        }
    }
}
