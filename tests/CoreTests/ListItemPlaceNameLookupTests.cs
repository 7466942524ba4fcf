// Tests of locating a list item by a custom place-name lookup, as the geocode workflow calls it: the item's mapped
// address values are looked up in a feature layer (on loopback) with a server token from the site's portal, and
// the found shape and out fields are written to the item.
namespace CoreTests
{
    using System;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.PlaceNameLookup;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using PlaceNameLookupTests;
    using Xunit;

    /// <summary>
    /// Tests in one named xUnit collection run one after another, so they do not race on the shared
    /// SPFarm.Local.
    /// </summary>
    [Collection("In-memory farm")]
    public class ListItemPlaceNameLookupTests
    {
        /// <summary>
        /// The layer's only feature: NAME Kent, POP 180000, at x -75.5; these are the values the
        /// asserts look for on the item.
        /// </summary>
        const string Counties = "{\"geometryType\":\"esriGeometryPoint\",\"spatialReference\":{\"wkid\":4326},"
            + "\"features\":[{\"attributes\":{\"NAME\":\"Kent\",\"POP\":180000},\"geometry\":{\"x\":-75.5,\"y\":39.1}}]}";

        [Fact]
        public void TheItemGetsTheShapeAndOutFieldsOfItsPlace()
        {
            // The portal answers paths ending in /oauth2/token with the app token and every other
            // path, such as generateToken, with the server token srv-tok.
            using (var portal = LocalHttpServer.Secure(r => Tuple.Create(200, r.Path.EndsWith("/oauth2/token")
                ? "{\"access_token\":\"app-tok\"}" : "{\"token\":\"srv-tok\",\"expires\":1}")))
            using (var layer = new LocalHttpServer(r => Tuple.Create(200, r.Path.EndsWith("/query") ? Counties : "{}")))
            {
                SPSite site = TokenProviderTests.SiteWithAppCredentials(portal);
                // The custom field type must be registered before CreateNewField can make the
                // Place column from its name.
                SPFarm.Local.RegisterFieldType(SPConstants.LocationOnMapCustomFieldTypeName, typeof(LocationOnMapCustomField));
                SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add("Stores", string.Empty, SPListTemplateType.GenericList)];
                list.Fields.Add("Street", SPFieldType.Text, false);
                // The shape column receives the found geometry as text.
                list.Fields.Add(SPConstants.ShapeColumn, SPFieldType.Note, false);
                list.Fields.Add("Population", SPFieldType.Number, false);
                list.Fields.Add(list.Fields.CreateNewField(SPConstants.LocationOnMapCustomFieldTypeName, "Place"));
                var field = (LocationOnMapCustomField)SharepointUtils.GetFirstFieldOfTypeName(list, SPConstants.LocationOnMapCustomFieldTypeName);
                var lookup = new PlaceNameLookupInfo { Source = layer.BaseUrl + "/arcgis/rest/services/Counties/FeatureServer/0", IsCustom = true };
                // NAME is the layer field the lookup searches; POP is returned as an out field
                // aliased Population, the name of the item's number column.
                lookup.Fields.Add(new LocationProviderField { Name = "NAME", Type = "string" });
                lookup.OutFields.Add(new CustomLocationTypeField { Id = "POP", Alias = "Population" });
                // The mapping ties the layer field NAME to the item column Street, so the item's
                // Street value Kent becomes the searched value.
                field.SetConfiguration(JsonSerializer.Serialize(new LocationFieldConfiguration
                {
                    AddressFieldsMapping = new AddressFieldsMappingCollection { { "NAME", "Street" } },
                    PlaceNameLookupInfo = lookup
                }));
                // Update stores the configuration set on the field, so the lookup reads it from
                // there.
                field.Update();
                SPListItem item = list.Items.Add();
                item["Street"] = "Kent";
                item.Update();

                LocationOnMapColumnValue value;
                new ListItemPlaceNameLookup(item, field, site).LookupAndUpdateListItem(out value);

                Assert.Equal("Kent", value.LastGeocodedAddress);
                // The Place column's value itself contains the found name.
                Assert.Contains("Kent", (string)item[field.Id]);
                Assert.Contains("-75.5", (string)item[SPConstants.ShapeColumn]);
                // POP 180000 from the feature is written to the Population column through its
                // alias.
                Assert.Equal(180000, Convert.ToInt32(item["Population"]));
                LocalHttpServer.Request query = layer.Requests.Single(r => r.Path.EndsWith("/query"));
                // The layer query carries the server token from generateToken, and that token was
                // asked for with the layer's URL as serverUrl.
                Assert.Equal("srv-tok", query.Parameter("token"));
                Assert.Equal(layer.BaseUrl + "/arcgis/rest/services/Counties/FeatureServer/0",
                    portal.Requests.Single(r => r.Path == "/sharing/rest/generateToken").Parameter("serverUrl"));
            }
        }
    }
}
