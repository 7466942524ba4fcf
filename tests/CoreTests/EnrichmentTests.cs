// Tests of geo-enrichment of a list item: the list's enrichment settings are sent with the item's location to the
// enrichment service (a loopback server here), and the returned values land in the list's columns.
namespace CoreTests
{
    using System;
    using System.Linq;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using PlaceNameLookupTests;
    using Xunit;

    /// <summary>
    /// Tests in one named xUnit collection run one after another, so they do not race on the shared
    /// SPFarm.Local.
    /// </summary>
    [Collection("In-memory farm")]
    public class EnrichmentTests
    {
        [Fact]
        public void EnrichedValuesAreWrittenToTheItemsColumns()
        {
            // The loopback server answers every request with status 200 and this one body,
            // whatever the path; its single feature carries TOTPOP 1234, the number the test
            // expects in the Population column.
            using (var server = new LocalHttpServer(r => Tuple.Create(200,
                "{\"results\":[{\"paramName\":\"GeoEnrichmentResult\",\"value\":{\"FeatureSet\":[{\"features\":[{\"attributes\":{\"ID\":\"0\",\"TOTPOP\":1234}}]}]}}]}")))
            {
                // A random eight-hex-digit host keeps each test's site apart from the others on
                // the shared farm.
                SPWeb web = SPFarm.Local.CreateSite("http://h3-" + Guid.NewGuid().ToString("N").Substring(0, 8)).RootWeb;
                SPList list = web.Lists[web.Lists.Add("Stores", "", SPListTemplateType.GenericList)];
                list.Fields.Add("Population", SPFieldType.Number, false);
                // GeoEnrichServerUrl sends the enrichment call to the loopback server, and the
                // variable's alias Population is the name of the column added just above, which is
                // where the returned TOTPOP must land.
                list.RootFolder.Properties["DataEnrichParameter"] = "{\"DataPacks\":[\"KeyGlobalFacts\"],\"GeoEnrichServerUrl\":\"" + server.BaseUrl +
                    "\",\"Radii\":1,\"SourceCountry\":\"US\",\"Unit\":\"esriMiles\",\"Variables\":[{\"Alias\":\"Population\",\"Id\":\"KeyGlobalFacts.TOTPOP\",\"Type\":\"esriFieldTypeDouble\"}]}";
                list.RootFolder.Update();
                SPListItem item = list.Items.Add();
                item["Title"] = "Store 1";
                item.Update();

                // The point is in WGS84 (wkid 4326); its x value is what the study area sent to
                // the server is checked for.
                GeoEnrichmentSharePointHelper.EnrichDataWithGeometry(item, new MapPoint(-117.19, 34.05, new SpatialReference(4326)));

                // The item is read again from the list, so the assertion sees the stored value
                // rather than the object passed to the helper.
                Assert.Equal(1234.0, Convert.ToDouble(list.GetItemById(item.ID)["Population"]));
                // Single also proves that enrichment made exactly one request.
                var request = server.Requests.Single();
                Assert.Equal("/GeoEnrichment/Enrich", request.Path);
                Assert.Contains("-117.19", request.Form["studyAreas"]);
                Assert.Equal("[\"KeyGlobalFacts.TOTPOP\"]", request.Form["analysisVariables"]);
                Assert.Contains("\"sourceCountry\":\"US\"", request.Form["useData"]);
            }
        }
    }
}
