// Tests of the two place-name lookups: the feature layer query and the hosted generate request.
namespace PlaceNameLookupTests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Tasks;
    using ESRI.ArcGIS.Mapping.PlaceNameLookup;
    using Xunit;

    public class LookupHelperTests
    {
        /// <summary>
        /// Three features. The second NAME carries a trailing space, and the first two have point
        /// geometry although geometryType says polygon. The server returns this for every request.
        /// </summary>
        const string CountiesFeatureSet = @"{""geometryType"":""esriGeometryPolygon"",""spatialReference"":{""wkid"":4326},
 ""features"":[
  {""attributes"":{""NAME"":""Kent"",""STATE"":""MD"",""POP"":19000},""geometry"":{""x"":-76.1,""y"":39.2}},
  {""attributes"":{""NAME"":""Kent "",""STATE"":""DE"",""POP"":180000},""geometry"":{""x"":-75.5,""y"":39.1}},
  {""attributes"":{""NAME"":""O'Brien"",""STATE"":""IA"",""POP"":14000},""geometry"":{""rings"":[[[-95.8,43.0],[-95.3,43.0],[-95.3,43.2],[-95.8,43.0]]]}}]}";

        /// <summary>
        /// Builds a lookup item whose values are keyed by the lookup field names.
        /// </summary>
        static LookupItem Item(string name, string state)
        {
            return new LookupItem { LookupValues = new Dictionary<string, object> { { "NAME", name }, { "STATE", state } } };
        }

        [Fact]
        public void FeatureLayerLookup_QueriesLayerAndHandsBackMatchPerItem()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, CountiesFeatureSet)))
            {
                var url = server.BaseUrl + "/arcgis/rest/services/Counties/FeatureServer/0";
                // The arguments are the layer URL, the field types, the lookup fields, and the
                // extra fields to return.
                var helper = new FeatureLayerLookupHelper(url, new Dictionary<string, string> { { "NAME", "string" }, { "STATE", "string" } },
                    new[] { "NAME", "STATE" }, new[] { "POP" });
                var found = new List<Graphic>();

                // "kent" and "Kent" differ only in case, and Kent/VT has no matching feature.
                helper.DoLookup(new[] { Item("kent", "DE"), Item("O'Brien", "IA"), Item("Kent", "VT") }, "tok123", found.Add);

                var request = server.Requests.Single();
                Assert.Equal("/arcgis/rest/services/Counties/FeatureServer/0/query", request.Path);
                // Values are lower-cased and deduplicated per field, with the quote in O'Brien
                // doubled. Because each field gets its own IN list, the query can return pairs
                // nobody asked for, such as Kent/MD, so items are matched to features after the
                // answer arrives.
                Assert.Equal("LOWER(NAME) IN ('kent','o''brien') AND LOWER(STATE) IN ('de','ia','vt')", request.Form["where"]);
                // The extra fields come first, then the lookup fields.
                Assert.Equal("POP,NAME,STATE", request.Form["outFields"]);
                Assert.Equal(new[] { "json", "4326", "true", "tok123" },
                    new[] { request.Form["f"], request.Form["outSR"], request.Form["returnGeometry"], request.Form["token"] });

                // One callback per item, in item order.
                Assert.Equal(3, found.Count);
                // Kent/DE matches the feature named "Kent " with POP 180000, so matching ignores
                // case and the trailing space. The Kent/MD feature is left unused.
                Assert.Equal(180000, found[0].Attributes["POP"]);
                var point = Assert.IsType<MapPoint>(found[0].Geometry);
                Assert.Equal(-75.5, point.X);
                Assert.Equal(4326, point.SpatialReference.WKID);
                // The single ring keeps all four of its points.
                Assert.Equal(4, Assert.IsType<Polygon>(found[1].Geometry).Rings.Single().Count);
                // Kent/VT found nothing, so null is handed back for it.
                Assert.Null(found[2]);
            }
        }

        /// <summary>
        /// A feature collection with one layer and one feature, whose FID is 0.
        /// </summary>
        const string GenerateAnswer = @"{""featureCollection"":{""layers"":[{""layerDefinition"":{""name"":""csv""},
 ""featureSet"":{""geometryType"":""esriGeometryPolygon"",""spatialReference"":{""wkid"":4326},
  ""features"":[{""attributes"":{""NAME"":""Kent"",""STATE"":""DE"",""FID"":0},""geometry"":{""rings"":[[[-75.7,38.8],[-75.3,38.8],[-75.5,39.3],[-75.7,38.8]]]}}]}}]}}";

        [Fact]
        public void HostedLookup_PostsCsvAndParametersAndHandsBackFeatureSet()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, GenerateAnswer)))
            {
                // The arguments are the source location type, the lookup fields, and the sharing
                // URL, which ends in "/".
                var helper = new HostedPlaceNameLookupHelper("US Counties", new[] { "NAME", "STATE" }, server.BaseUrl + "/sharing/");
                var item = Item("Kent", "DE");
                string json = null;
                var failed = false;

                helper.DoLookup(new[] { item }, j => json = j, () => failed = true);

                // The asserts run straight after DoLookup with no wait, so the request and its
                // callback have finished by the time it returns.
                Assert.False(failed);
                var request = server.Requests.Single();
                // "content/features/generate" is appended directly to the sharing URL.
                Assert.Equal("/sharing/content/features/generate", request.Path);
                Assert.Equal("csv", request.Form["filetype"]);
                Assert.Equal("json", request.Form["f"]);
                var nl = Environment.NewLine;
                // The CSV is a header of the lookup fields plus FID, then one row per item
                // numbered from 0, with each line ending in Environment.NewLine.
                Assert.Equal("NAME,STATE,FID" + nl + "Kent,DE,0" + nl, request.Form["text"]);
                var parameters = (IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(request.Form["publishParameters"]);
                Assert.Equal("US Counties", parameters["sourceLocationType"]);
                Assert.Equal("lookup", parameters["locationType"]);
                // lookupFields maps each field name to itself.
                Assert.Equal("STATE", ((IDictionary<string, object>)parameters["lookupFields"])["STATE"]);
                var schemaFields = ((object[])((IDictionary<string, object>)parameters["sourceSchema"])["fields"]).Cast<IDictionary<string, object>>();
                Assert.Equal(new[] { "NAME", "STATE", "FID" }, schemaFields.Select(f => f["name"]));

                var featureSet = FeatureSet.FromJson(json);
                var feature = featureSet.Features.Single();
                // The returned FID equals the item's Id, which links the feature back to its item.
                Assert.Equal(item.Id, feature.Attributes["FID"]);
                Assert.IsType<Polygon>(feature.Geometry);
                Assert.Equal(4326, featureSet.SpatialReference.WKID);
            }
        }

        [Fact]
        public void HostedLookup_SendsItsTokenAndQuotesValuesHoldingCommas()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(200, GenerateAnswer)))
            {
                // The fourth argument is the token sent with the request.
                var helper = new HostedPlaceNameLookupHelper("US Counties", new[] { "NAME", "STATE" }, server.BaseUrl + "/sharing/", "tok123");

                helper.DoLookup(new[] { Item("Kent, Maryland", "MD") }, j => { }, () => { });

                var request = server.Requests.Single();
                Assert.Equal("tok123", request.Form["token"]);
                var nl = Environment.NewLine;
                // A value containing a comma is wrapped in double quotes, so it stays a single CSV
                // column.
                Assert.Equal("NAME,STATE,FID" + nl + "\"Kent, Maryland\",MD,0" + nl, request.Form["text"]);
            }
        }

        [Fact]
        public void HostedLookup_FailedRequestCallsErrorCallback()
        {
            using (var server = new LocalHttpServer(r => Tuple.Create(500, "down")))
            {
                var helper = new HostedPlaceNameLookupHelper("US Counties", new[] { "NAME", "STATE" }, server.BaseUrl + "/sharing/");
                var completed = false;
                var failed = false;

                helper.DoLookup(new[] { Item("Kent", "DE") }, j => completed = true, () => failed = true);

                // An error status reaches only the error callback, never the success callback.
                Assert.True(failed);
                Assert.False(completed);
            }
        }
    }
}
