// Runs the server jobs of 002 and 008 through the stand-in SharePoint host, as the README's commands do: the
// feature activation, the application pages (got and posted) and the Location field editor. The web parts are not
// here: Mono's System.Web has no WebPartManager, so they cannot run under Mono.
namespace HostTests
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text.RegularExpressions;
    using System.Web;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Xunit;

    public class HostTests
    {
        const string Pages = "/_layouts/ESRI.ArcGIS.Mapping.SharePoint/pages/";

        static string Host(params string[] args)
        {
            return SharePointHost.Program.Execute(args);
        }

        // The value of the hidden field with this id in the last page of the output.
        static string Hidden(string output, string id)
        {
            // The pattern needs the id attribute before value in the same tag. The last match is
            // taken because the output may hold several pages, such as a get after a post.
            MatchCollection matches = Regex.Matches(output, "<input[^>]*id=\"" + id + "\"[^>]*value=\"([^\"]*)\"");
            Assert.NotEmpty(matches);
            // Attribute values are HTML-encoded, so &quot; and similar entities are turned back
            // into characters.
            return HttpUtility.HtmlDecode(matches[matches.Count - 1].Groups[1].Value);
        }

        static string LocationConfiguration()
        {
            // Address maps to Street and coordinates to ShapeX and ShapeY; no locator is set.
            var configuration = new LocationFieldConfiguration
            {
                AddressFieldsMapping = new AddressFieldsMappingCollection { { "Address", "Street" } },
                CoordinateFieldsMapping = new CoordinateFieldsMapping { XCoordinateFieldName = "ShapeX", YCoordinateFieldName = "ShapeY" }
            };
            return JsonSerializer.Serialize(configuration);
        }

        [Fact]
        public void ActivationProvisionsTheListsAndSettings()
        {
            // Commands run in order: activation, then the items of three libraries and the fields
            // of the User Information List.
            string output = Host("activate", "items", "Esri Maps Configuration Files", "items", "Esri Maps Printing Files", "items", "Esri Maps Symbols",
                                 "fields", "User Information List");
            // Each list must appear as its name followed by " (".
            foreach (string list in new[] { "Esri Maps Connections", "Esri Maps Locators", "Esri Maps Base Maps", "Esri Maps Configuration Settings",
                                            "ArcGIS Mapping Extensions", "Esri Maps Extensions", "Esri Maps Extension Packs", "Esri Maps Symbols" })
                Assert.Contains(list + " (", output);
            Assert.Contains("AllowSignInOverHttpProxy = False", output);
            Assert.Contains("EsriMapsProxy = proxy.ashx", output);
            Assert.Matches("GeometryService = http", output);
            foreach (string file in new[] { "MapWebPartStartupMapDocument.xaml", "DefaultLayout.xaml", "DefaultTools.xml", "LocationOnMapStartupMapDocument.xaml",
                                            "DefaultLinearGradientBrushes.xaml", "HeatMapLinearGradientBrushes.xaml", "Basic.png", "Basic.xaml",
                                            "PrintLayoutList.xml", "WithMapElements.png", "WithMapElements.xaml", "Markers.json" })
                Assert.Contains("FileLeafRef = " + file, output);
            Assert.Contains("ArcGISGeometryType = MarkerSymbol", output);
            Assert.Contains("EsriCustomLocationType (Note)", output);
            Assert.Contains("site workflow Esri Maps Connect (d4d8368e-a14c-4fd5-9161-b050effb6abe)", output);
            // No "!!" may appear anywhere in the output.
            Assert.DoesNotContain("!!", output);
        }

        [Fact]
        public void WorkflowSettingsStoresAndReadsTheCredentials()
        {
            // Posts the credentials, then gets the page again; Hidden reads from that last page.
            string output = Host(
                "post", Pages + "WorkflowSettings.aspx", "hdnWorkflowCredentials={\"client_id\":\"app-7\",\"client_secret\":\"s3\",\"owner\":\"gis-user\",\"credentialType\":\"Workflow\"}", "btnUpdate",
                "get", Pages + "WorkflowSettings.aspx");
            Assert.Contains("esriMapsApp.onCredentialsSet('success')", output);
            string configuration = Hidden(output, "hdnConfiguration");
            // The stored credentials come back under other names: owner as userName and client_id
            // as appId.
            Assert.Contains("\"userName\":\"gis-user\"", configuration);
            Assert.Contains("\"appId\":\"app-7\"", configuration);
        }

        [Fact]
        public void ManageExtensionsTakesAPackageAndListsIt()
        {
            // A unique temp zip, deleted in the finally block even if an assert fails.
            string package = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            using (ZipArchive zip = new ZipArchive(File.Create(package), ZipArchiveMode.Create))
            {
                // The manifest entry supplies the name, which becomes both the item Title and the
                // pack folder name.
                using (var writer = new StreamWriter(zip.CreateEntry("manifest.json.txt").Open()))
                    writer.Write("{\"name\":\"Heat Tools\",\"description\":\"Heat map tools\"}");
                using (var writer = new StreamWriter(zip.CreateEntry("HeatTools.js").Open()))
                    writer.Write("var heat = 1;");
            }
            try
            {
                // "fileUpload=@" followed by a path posts that file as the upload; afterwards the
                // extensions list is printed.
                string output = Host("post", Pages + "ManageExtensions.aspx", "fileUpload=@" + package, "fromAddress", "items", "Esri Maps Extensions");
                Assert.Contains("Title = Heat Tools", output);
                Assert.Contains("URL = http://localhost/Esri Maps Extension Packs/Heat Tools", output);
                // The query of the view page carries an address: the redirect still goes there.
                Assert.Contains("-> 302", output);
                // Spaces in the extension URL and name are escaped as %20 in the redirect.
                Assert.Contains("ViewExtension.aspx?ExtensionUrl=http://localhost/Esri%20Maps%20Extension%20Packs/Heat%20Tools&ExtensionName=Heat%20Tools", output);
            }
            finally
            {
                File.Delete(package);
            }
        }

        [Fact]
        public void TokenHostedPageFramesTheHostedPageWithItsQuery()
        {
            string output = Host("get", Pages + "TokenHostedPage.aspx?configurationId=cfg1&HeightStyle=300px");
            Assert.Contains("id='EsriMapsPageFrame'", output);
            // The query is passed on to the framed page; '&' shows as &amp; because it sits in an
            // HTML attribute.
            Assert.Contains("/_layouts/ESRI.ArcGIS.Mapping.SharePoint/pages/HostedPage.html?configurationId=cfg1&amp;HeightStyle=300px", output);
            // The HeightStyle value becomes the frame's CSS height.
            Assert.Contains("height: 300px", output);
        }

        [Fact]
        public void GeocodeAssociationFormHostsTheWizardAndSavesTheAssociationAndLocationField()
        {
            string form = Pages + "GeocodeWorkflowAssociationForm.aspx?List=Stores&WorkflowName=Locate+stores&WorkflowDefinition=a6ef3fb1-0d21-414b-8a46-b01d484d8e10&TaskList=zStore+Tasks&HistoryList=zStore+History&AutoStartChange=ON";
            string output = Host(
                "list", "Stores", "Street:Text",
                "get", form,
                "post", form, "hdnLocationFieldConfiguration=" + LocationConfiguration(), "hdnAssociationData={}", "btnOk",
                "fields", "Stores");
            Assert.Contains("xap/ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard.xap", output);
            Assert.Matches("Location: [^\\n]*WrkSetng.aspx", output);
            // The fields listing shows the Location column with a LocationFieldConfiguration
            // attribute that holds the posted ShapeX mapping.
            Assert.Matches("\\(ESRI.ArcGIS.Mapping.SharePoint.Location\\)[^\\n]*LocationFieldConfiguration=\"[^\"]*ShapeX", output);
            Assert.Contains("association Locate stores", output);
        }

        [Fact]
        public void LocationFieldEditorSavesItsConfigurationAndRejectsASecondLocationColumn()
        {
            // The display name is appended to this query; in "Second+place" the '+' stands for a
            // space.
            string newColumn = "/_layouts/FldEdit.aspx?List=Stores&FieldType=ESRI.ArcGIS.Mapping.SharePoint.Location&DisplayName=";
            string output = Host(
                "list", "Stores", "Street:Text",
                "post", newColumn + "Place", "hdnLocationFieldConfiguration=" + LocationConfiguration(), "OK",
                "post", newColumn + "Second+place", "hdnLocationFieldConfiguration=" + LocationConfiguration(), "OK",
                "fields", "Stores");
            Assert.Contains("Saved column Place", output);
            Assert.Matches("Place \\(ESRI.ArcGIS.Mapping.SharePoint.Location\\)[^\\n]*ShapeX", output);
            // The second Location column is rejected with the single-column message, which appears
            // HTML-encoded in the output.
            Assert.Contains(ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.SingleLocationColumnMessage, HttpUtility.HtmlDecode(output));
            // The rejected column's internal name, with its space written as _x0020_, must not
            // appear in the fields listing.
            Assert.DoesNotContain("Second_x0020_place (", output);
        }
    }
}
