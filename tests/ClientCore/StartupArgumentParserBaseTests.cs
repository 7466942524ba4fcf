// Tests of the startup parser base: the values every client app reads from the hidden fields the host names.
using System.Collections.Generic;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using Xunit;

namespace Tests.ClientCore
{
    /// <summary>
    /// The parser reads the host page's hidden fields.
    /// </summary>
    public class StartupArgumentParserBaseTests
    {
        [Fact]
        public void Parse_ReadsSiteValuesAndCultureFromTheNamedHiddenFields()
        {
            // Builds init parameters from the named hidden field values.
            var initParams = HiddenFieldPage.Render(new Dictionary<string, string>
            {
                { "SiteUrl", "http://portal.test/sites/maps" },
                { "RootSiteUrl", "http://portal.test" },
                { "WebApplicationUrl", "http://portal.test" },
                { "SharePointServerVersion", "SP2013" },
                { "Culture", "fr-FR" },
            });

            var parser = new StartupArgumentParserBase();
            parser.Parse(initParams);

            Assert.Equal("http://portal.test/sites/maps", parser.SiteUrl);
            Assert.Equal("http://portal.test", parser.RootSiteUrl);
            Assert.Equal("http://portal.test", parser.WebApplicationUrl);
            // The value "SP2013" is reduced to its number, "2013".
            Assert.Equal("2013", parser.SharePointServerVersion);
            // Culture comes back as a culture object built from "fr-FR".
            Assert.Equal("fr-FR", parser.Culture.Name);
        }
    }
}
