// Tests of token generation with app credentials: TokenProvider exchanges the app id and secret saved for the site's
// portal (served on loopback, over HTTPS as the generator requires) for an access token.
namespace CoreTests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
    using Microsoft.SharePoint;
    using PlaceNameLookupTests;
    using Xunit;

    /// <summary>
    /// Tests in one named xUnit collection run one after another, so they do not race on the shared
    /// SPFarm.Local.
    /// </summary>
    [Collection("In-memory farm")]
    public class TokenProviderTests
    {
        // An activated site pointed at the portal, with app credentials saved for it at the workflow level.
        internal static SPSite SiteWithAppCredentials(LocalHttpServer portal)
        {
            SPSite site = CredentialsTests.ActivatedSite();
            // Writes the loopback portal's base URL into the site's ArcGISConnection setting.
            CredentialsTests.SetPortal(site, portal.BaseUrl);
            // The credentials hold only the portal's host and port; the token calls below still
            // find them, so this form matches the site's portal.
            CredentialsManager.SetCredentials(site, new Dictionary<string, string>
            {
                { "UserName", "owner" }, { "AppId", "app-7" }, { "AppSecret", "s3" }, { "ArcGISConnection", new Uri(portal.BaseUrl).Authority }, { "AutoSignGuest", "false" }
            }, PermissionsLevel.Workflow);
            return site;
        }

        [Fact]
        public void AppCredentialsAreExchangedForAnAccessToken()
        {
            // A loopback HTTPS server that answers every request with this access token.
            using (var portal = LocalHttpServer.Secure(r => Tuple.Create(200, "{\"access_token\":\"tok-1\",\"expires_in\":7200}")))
            {
                SPSite site = SiteWithAppCredentials(portal);

                Assert.Equal("tok-1", TokenProvider.GetToken(site, PermissionsLevel.Workflow));

                // Single: one request suffices, sent to /sharing/oauth2/token with the
                // client-credentials grant.
                LocalHttpServer.Request request = portal.Requests.Single();
                Assert.Equal("/sharing/oauth2/token", request.Path);
                Assert.Equal(new[] { "app-7", "s3", "client_credentials" },
                    new[] { request.Parameter("client_id"), request.Parameter("client_secret"), request.Parameter("grant_type") });
            }
        }

        [Fact]
        public void AServerTokenIsKeptUntilThePortalsExpiryThenFetchedAgain()
        {
            // Current time in milliseconds since the Unix epoch, the unit of the portal's expires
            // value.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            // Each generateToken reply dequeues one expiry: the first lies a minute in the past,
            // the second an hour ahead.
            var expiries = new Queue<long>(new[] { now - 60000, now + 3600000 });
            // The token's number is the queue count before the dequeue, so the first reply is
            // server-2, the second server-1.
            using (var portal = LocalHttpServer.Secure(r => r.Path.EndsWith("/generateToken")
                ? Tuple.Create(200, "{\"token\":\"server-" + expiries.Count + "\",\"expires\":" + expiries.Dequeue() + "}")
                : Tuple.Create(200, "{\"access_token\":\"tok-1\",\"expires_in\":7200}")))
            {
                SPSite site = SiteWithAppCredentials(portal);
                string serverUrl = portal.BaseUrl + "/arcgis/rest/services";

                // First call: server-2 comes back already expired. Second call: it is fetched
                // again, giving server-1, valid for an hour. Third call: server-1 is reused, so
                // generateToken is hit exactly twice.
                Assert.Equal("server-2", TokenProvider.GetServerToken(site, serverUrl, PermissionsLevel.Workflow));
                Assert.Equal("server-1", TokenProvider.GetServerToken(site, serverUrl, PermissionsLevel.Workflow));
                Assert.Equal("server-1", TokenProvider.GetServerToken(site, serverUrl, PermissionsLevel.Workflow));
                Assert.Equal(2, portal.Requests.Count(q => q.Path.EndsWith("/generateToken")));
            }
        }
    }
}
