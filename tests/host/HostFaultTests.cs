// The server jobs that rest on the SharePoint stand-in's own rules, run through the project's code: the association
// form's error page, the feature's deactivation, the SharePoint version the wizard is given, and the query string the
// geocoder's request creator extends.
namespace HostTests
{
    using System;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using PlaceNameLookupTests;
    using Xunit;

    public class HostFaultTests
    {
        const string Pages = "/_layouts/ESRI.ArcGIS.Mapping.SharePoint/pages/";
        /// <summary>
        /// The association form with list, workflow name, definition, task list and history list in
        /// its query.
        /// </summary>
        const string Form = Pages + "GeocodeWorkflowAssociationForm.aspx?List=Stores&WorkflowName=Locate+stores&WorkflowDefinition=a6ef3fb1-0d21-414b-8a46-b01d484d8e10&TaskList=zStore+Tasks&HistoryList=zStore+History";

        /// <summary>
        /// Runs the host with the commands in order and returns everything it printed; the tests
        /// split and search that text.
        /// </summary>
        static string Host(params string[] args)
        {
            return SharePointHost.Program.Execute(args);
        }

        static string Configuration(string addressField)
        {
            // Builds the posted hidden field, mapping Address to the given column; the test passes
            // "-None-" for the unmapped case.
            return "hdnLocationFieldConfiguration={\"AddressFieldsMapping\":{\"Address\":\"" + addressField + "\"},\"CoordinateFieldsMapping\":{\"XCoordinateFieldName\":\"ShapeX\",\"YCoordinateFieldName\":\"ShapeY\"}}";
        }

        [Fact]
        public void TheAssociationFormShowsTheErrorPageForAnUnmappedAddressAndRedirectsOnceMapped()
        {
            // One run posts the same form twice: first with the address unmapped, then with it
            // mapped to Street.
            string output = Host(
                "list", "Stores", "Street:Text",
                "post", Form, Configuration("-None-"), "hdnAssociationData={}", "btnOk",
                "post", Form, Configuration("Street"), "hdnAssociationData={}", "btnOk");
            // Text before the first "== POST " lands at index 0, so posts[1] and posts[2] are the
            // two posts in order.
            string[] posts = output.Split(new[] { "== POST " }, StringSplitOptions.None);
            Assert.Contains("-> 500", posts[1]);
            Assert.Contains(ESRI.ArcGIS.Mapping.SharePoint.Core.Resources.Strings.AddressMappingNotConfigured, posts[1]);
            // The failed post must not redirect.
            Assert.DoesNotContain("Location:", posts[1]);
            // The second post redirects to the workflow settings page; its List value starts with
            // "%7b", an escaped '{'.
            Assert.Matches("Location: [^\\n]*/WrkSetng.aspx\\?List=%7b", posts[2]);
        }

        [Fact]
        public void DeactivationRemovesTheFeaturesWebPartsAndTheConnectWorkflow()
        {
            string output = Host("items", "Web Part Gallery", "deactivate");
            // Text before the marker must list the web parts in the feature's group, and nothing
            // may follow it.
            string[] steps = output.Split(new[] { "== web part gallery" }, StringSplitOptions.None);
            Assert.Contains("Group = Esri Maps", steps[0]);
            Assert.Equal(string.Empty, steps[1].Trim());
        }

        [Fact]
        public void TheWizardIsGivenTheVersionOfTheFarmsSharePoint()
        {
            string output = Host("list", "Stores", "Street:Text", "get", Form);
            // The wizard gets the version as a hidden input value, here SP2010.
            Assert.Contains("id=\"SilverlightControlHost_SharePointServerVersion\" value=\"SP2010\"", output);
        }

        [Fact]
        public void TheGeocoderAsksTheLocatorForStorage()
        {
            // The locator answers with an error body, so geocoding throws; the test only inspects
            // the request it sent.
            using (var locator = new LocalHttpServer(request => Tuple.Create(200, "{\"error\":{\"message\":\"no candidates\"}}")))
            {
                SPFarm.Reset();
                SPSite site = SPFarm.Local.CreateSite("http://localhost");
                SPContext.Current = new SPContext(site.RootWeb);
                SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add("Stores", string.Empty, SPListTemplateType.GenericList)];
                list.Fields.Add("Street", SPFieldType.Text, false);
                SPListItem item = list.Items.Add();
                item["Street"] = "380 New York St";
                item.Update();
                var configuration = new LocationFieldConfiguration
                {
                    AddressFieldsMapping = new AddressFieldsMappingCollection { { "Address", "Street" } },
                    LocatorInfo = new ESRI.ArcGIS.Mapping.Core.LocatorInfo { Url = locator.BaseUrl + "/GeocodeServer" }
                };

                int candidates;
                string address;
                // ThrowsAny accepts any exception type, since only the request matters here.
                Assert.ThrowsAny<Exception>(() => new SharePointListItemGeocoder().GeocodeListItem(item, configuration, out candidates, out address));

                string query = Uri.UnescapeDataString(locator.Requests[0].Query);
                Assert.Contains("Address=380 New York St", query);
                // The query carries forStorage=true alongside the address.
                Assert.Contains("forStorage=true", query);
            }
        }
    }
}
