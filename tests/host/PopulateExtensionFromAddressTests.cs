// The Manage Extensions page adding an extension from its address, as the README's host command posts it: the page
// reads the extension's manifest from the address (served on loopback) and lists the extension.
namespace HostTests
{
    using System;
    using System.Linq;
    using System.Web;
    using PlaceNameLookupTests;
    using Xunit;

    public class PopulateExtensionFromAddressTests
    {
        [Fact]
        public void TheExtensionAtTheAddressIsListed()
        {
            using (var server = new LocalHttpServer(r => r.Path == "/ext/heat/manifest.json.txt"
                ? Tuple.Create(200, "{\"name\":\"Heat Tools\",\"description\":\"Heat map tools\"}") : Tuple.Create(404, "")))
            {
                string address = HttpUtility.UrlEncode("{\"url\":\"" + server.BaseUrl + "/ext/heat\",\"source\":\"web\"}");
                string output = SharePointHost.Program.Execute(new[] {
                    "post", "/_layouts/ESRI.ArcGIS.Mapping.SharePoint/pages/ManageExtensions.aspx", "hdnExtensionFromAddress=" + address, "fromAddress",
                    "items", "Esri Maps Extensions" });

                Assert.Equal("/ext/heat/manifest.json.txt", server.Requests.Single().Path);
                Assert.Contains("Title = Heat Tools", output);
                Assert.Contains("URL = " + server.BaseUrl + "/ext/heat", output);
            }
        }
    }
}
