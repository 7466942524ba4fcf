// Tests of the server control that hosts a Silverlight application: the object it renders and the values it hands on.
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using ESRI.ArcGIS.Mapping.SharePoint.ServerControls;
using Xunit;

namespace Tests.WebParts
{
    public class SilverlightControlHostTests
    {
        [Fact]
        public void Render_WritesTheObjectWithEachInitValueInAHiddenInputNamedByInitParams()
        {
            // Width is a percentage and height is in pixels; only the height is checked, in the
            // root's style.
            var host = new SilverlightControlHost
            {
                ID = "map",
                Width = new Unit(100, UnitType.Percentage),
                Height = new Unit(500, UnitType.Pixel),
                Source = "http://portal.test/xap/app.xap",
                Culture = "fr-FR",
                SplashScreenSouce = "http://portal.test/xap/SplashScreen.xaml",
                OnSourceDownloadProgressChangedJavaScriptHandler = "_esri_onProgress"
            };
            // The JSON holds a comma, '=', '&' and '<'. These would break the comma- and
            // '='-separated initParams or the markup if written inline, so it must come back
            // unchanged from its hidden input.
            const string json = "{\"BaseMaps\":[{\"Name\":\"a,b\"}],\"Url\":\"x=1&y=<2>\"}";
            host.InitializationData.Add("SiteUrl", "http://portal.test/sites/maps");
            host.InitializationData.Add("ConfigurationStore", json);

            var writer = new StringWriter();
            host.RenderControl(new HtmlTextWriter(writer));
            // Parsing as a single element requires the host to wrap the object and the inputs in
            // one root element.
            XElement root = XElement.Parse(writer.ToString());

            XElement plugin = root.Element("object");
            Assert.Equal("map", (string)plugin.Attribute("id"));
            Assert.Equal("application/x-silverlight-2", (string)plugin.Attribute("type"));
            var parameters = plugin.Elements("param").ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
            Assert.Equal("http://portal.test/xap/app.xap", parameters["source"]);
            Assert.Equal("fr-FR", parameters["culture"]);
            Assert.Equal("http://portal.test/xap/SplashScreen.xaml", parameters["splashscreensource"]);
            Assert.Equal("_esri_onProgress", parameters["onSourceDownloadProgressChanged"]);

            var fields = root.Elements("input").ToDictionary(i => (string)i.Attribute("id"), i => (string)i.Attribute("value"));
            // The pairs name input ids, not values, so values reach the application only through
            // the hidden inputs.
            var initParams = parameters["initParams"].Split(',').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
            // Culture, taken from the host's Culture property, comes first, followed by the
            // InitializationData entries in the order they were added.
            Assert.Equal(new[] { "Culture", "SiteUrl", "ConfigurationStore" }, initParams.Keys.ToArray());
            Assert.Equal("fr-FR", fields[initParams["Culture"]]);
            Assert.Equal("http://portal.test/sites/maps", fields[initParams["SiteUrl"]]);
            Assert.Equal(json, fields[initParams["ConfigurationStore"]]);
            Assert.Contains("height:500px", (string)root.Attribute("style"));
        }
    }
}
