// Tests of the startup parser base: the values every client app reads from the hidden fields the host names.
using System.Collections.Generic;
using System.Windows.Browser;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using Xunit;

namespace Tests.ClientCore
{
    public class StartupArgumentParserBaseTests
    {
        private static string addHiddenField(string value)
        {
            HtmlElement input = HtmlPage.Document.CreateElement("input");
            input.Id = "hdn" + System.Guid.NewGuid().ToString("N");
            input.SetAttribute("type", "hidden");
            input.SetAttribute("value", value);
            HtmlPage.Document.Body.AppendChild(input);
            return input.Id;
        }

        [Fact]
        public void Parse_ReadsSiteValuesAndCultureFromTheNamedHiddenFields()
        {
            var initParams = new Dictionary<string, string>
            {
                { "SiteUrl", addHiddenField("http://portal.test/sites/maps") },
                { "RootSiteUrl", addHiddenField("http://portal.test") },
                { "WebApplicationUrl", addHiddenField("http://portal.test") },
                { "SharePointServerVersion", addHiddenField("2013") },
                { "Culture", addHiddenField("fr-FR") },
            };

            var parser = new StartupArgumentParserBase();
            parser.Parse(initParams);

            Assert.Equal("http://portal.test/sites/maps", parser.SiteUrl);
            Assert.Equal("http://portal.test", parser.RootSiteUrl);
            Assert.Equal("http://portal.test", parser.WebApplicationUrl);
            Assert.Equal("2013", parser.SharePointServerVersion);
            Assert.Equal("fr-FR", parser.Culture.Name);
        }

        [Fact]
        public void Parse_LeavesValuesNullWhenTheKeyOrItsFieldIsMissing()
        {
            var parser = new StartupArgumentParserBase();
            parser.Parse(new Dictionary<string, string> { { "SiteUrl", "noSuchField" } });

            Assert.Null(parser.SiteUrl);
            Assert.Null(parser.RootSiteUrl);
            Assert.Null(parser.Culture);
        }
    }
}
