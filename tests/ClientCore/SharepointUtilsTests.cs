// Tests of 009's URL and CAML helpers as the image URL resolver and the list providers use them.
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using Xunit;

namespace Tests.ClientCore
{
    /// <summary>
    /// This shares its collection with SharePointDataSourceTests, because both set the static
    /// current site.
    /// </summary>
    [Collection("SharepointUtils current site")]
    public class SharepointUtilsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each case, so the current web application and site are
        /// reset before every case. The site URL ends with a slash, and the port is 8080.
        /// </summary>
        public SharepointUtilsTests()
        {
            SharepointUtils.SetCurrentWebAppUrl("http://portal.test:8080");
            SharepointUtils.SetCurrentSiteUrl("http://portal.test:8080/sites/maps/");
        }

        [Fact]
        public void UrlsResolveAgainstTheCurrentSiteAndQueriesUseInternalNames()
        {
            var resolver = new SharePointImageUrlResolver();
            // A path starting with "/" resolves against the web application URL. The relative path
            // below resolves against the site URL. An absolute URL comes back unchanged.
            Assert.Equal("http://portal.test:8080/_layouts/images/pin.png", resolver.ResolveUrl("/_layouts/images/pin.png"));
            Assert.Equal("http://portal.test:8080/sites/maps/SiteAssets/pin.png", resolver.ResolveUrl("SiteAssets/pin.png"));
            Assert.Equal("https://cdn.test/pin.png", resolver.ResolveUrl("https://cdn.test/pin.png"));
            // A null argument gives the current site URL, trailing slash kept.
            Assert.Equal("http://portal.test:8080/sites/maps/", SharepointUtils.GetUrlRelativeToWebApplication(null));

            // Site and web application comparisons ignore a trailing slash and the host's case, not its port or name.
            Assert.True(SharepointUtils.IsCurrentSite("http://portal.test:8080/sites/maps"));
            Assert.False(SharepointUtils.IsCurrentSite("http://portal.test:8080/sites/other"));
            Assert.True(SharepointUtils.IsUrlWithinCurrentWebApplication("http://PORTAL.test:8080/sites/other"));
            Assert.False(SharepointUtils.IsUrlWithinCurrentWebApplication("http://portal.test:9090/sites/maps"));
            Assert.False(SharepointUtils.IsUrlWithinCurrentWebApplication("http://portal.test.evil:8080/sites/maps"));

            // The arguments are the view fields, null, the Where clause and null. The Where clause
            // is placed inside Query, and ViewFields follows.
            var query = SharepointUtils.BuildCamlQuery(new[] { "Title", "Display Name" }, null,
                "<Where><Eq><FieldRef Name='Title' /><Value Type='Text'>GeometryService</Value></Eq></Where>", null);
            // The field name "Display Name" is written in its internal form, with the space
            // encoded as _x0020_.
            Assert.Equal("<View><Query><Where><Eq><FieldRef Name='Title' /><Value Type='Text'>GeometryService</Value></Eq></Where></Query>"
                + "<ViewFields><FieldRef Name='Title' /><FieldRef Name='Display_x0020_Name' /></ViewFields></View>", query.ViewXml);
        }
    }
}
