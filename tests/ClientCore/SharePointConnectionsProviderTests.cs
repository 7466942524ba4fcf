// Tests of the SharePoint connections provider: the root site's connections list, and the personalized connections the
// map web part saves and reads back.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Tests.ClientCore
{
    /// <summary>
    /// Each case that creates a site gives it its own host, because SPFarm.Local lives for the
    /// whole process. The provider takes two URLs. Its first result is a SharePoint connection for
    /// the second URL. The entries read from the "Esri Maps Connections" list at the first URL
    /// follow it.
    /// </summary>
    public class SharePointConnectionsProviderTests
    {
        /// <summary>
        /// Turns the provider's event-based call into a return value. Both handlers set the same
        /// wait handle, so the wait ends on success or failure. The 20-second limit fails the case
        /// instead of hanging it. The handlers are never removed, so a second call on the same
        /// provider would also run the earlier ones.
        /// </summary>
        private static List<Connection> getConnections(SharePointConnectionsProvider provider)
        {
            List<Connection> connections = null;
            Exception failure = null;
            var done = new ManualResetEvent(false);
            // The connections are copied into a list inside the handler, while the completion
            // event is being raised.
            provider.GetConnectionsCompleted += (s, e) => { connections = e.Connections.ToList(); done.Set(); };
            provider.GetConnectionsFailed += (s, e) => { failure = e.Exception; done.Set(); };
            provider.GetConnectionsAsync(null);
            Assert.True(done.WaitOne(20000));
            Assert.Null(failure);
            return connections;
        }

        [Fact]
        public void ListConnectionsAreReadAndTheCurrentSiteComesFirst()
        {
            // A distinct host keeps this site's lists apart from sites that other cases add to the
            // shared farm.
            SPSite site = SPFarm.Local.CreateSite("http://connections.test");
            SPWeb web = site.RootWeb;
            // The list title is the one the provider reads connections from; its Title column
            // becomes the connection's Name.
            SPList list = web.Lists[web.Lists.Add("Esri Maps Connections", "", SPListTemplateType.GenericList)];
            list.Fields.Add("URL", SPFieldType.URL, true);
            // Server is a single-choice field. The value "ArcGIS Server" is what turns into
            // ConnectionType.ArcGisServer below.
            list.Fields.Add("Server", SPFieldType.Choice, false, true, new StringCollection { "SharePoint", "ArcGIS Server", "Spatial Data Service" });
            SPListItem item = list.Items.Add();
            item["Title"] = "Parcels";
            item["URL"] = "http://gis.test/arcgis/rest/services";
            item["Server"] = "ArcGIS Server";
            item.Update();

            // The first URL is where the connections list is read. The second, the current site,
            // comes back as the leading SharePoint connection.
            var provider = new SharePointConnectionsProvider("http://connections.test", "http://connections.test/sites/maps");
            List<Connection> connections = getConnections(provider);

            // There are two entries: the current-site connection, then the single list item.
            Assert.Equal(2, connections.Count);
            Assert.Equal(ConnectionType.SharePoint, connections[0].ConnectionType);
            Assert.Equal("http://connections.test/sites/maps", connections[0].Url);
            Assert.Equal("Parcels", connections[1].Name);
            Assert.Equal("http://gis.test/arcgis/rest/services", connections[1].Url);
            Assert.Equal(ConnectionType.ArcGisServer, connections[1].ConnectionType);
        }

        [Fact]
        public void ASharePointConnectionWithoutUrlIsListed()
        {
            SPSite site = SPFarm.Local.CreateSite("http://nourl.test");
            SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add("Esri Maps Connections", "", SPListTemplateType.GenericList)];
            // URL is created as not required here, so an item can be saved with no URL at all.
            list.Fields.Add("URL", SPFieldType.URL, false);
            list.Fields.Add("Server", SPFieldType.Choice, false, true, new StringCollection { "SharePoint", "ArcGIS Server", "Spatial Data Service" });
            SPListItem item = list.Items.Add();
            item["Title"] = "Old site";
            item["Server"] = "SharePoint";
            item.Update();

            // Both URLs are the same site, yet the current-site connection is still added ahead of
            // the list item.
            List<Connection> connections = getConnections(new SharePointConnectionsProvider("http://nourl.test", "http://nourl.test"));

            Assert.Equal(2, connections.Count);
            Assert.Equal("http://nourl.test", connections[0].Url);
            Assert.Equal("Old site", connections[1].Name);
            // An item with no URL value gives a connection whose Url is null, not an empty string.
            Assert.Null(connections[1].Url);
        }

        [Fact]
        public void SavedConnectionsIncludingOnesAddedAtRunTimeAreReadBack()
        {
            // An empty serialized array in the data contract namespace. Once
            // PersonalizedConnections is set, the result below is empty: neither list items nor
            // the current-site connection are added.
            var first = new SharePointConnectionsProvider("http://portal.test", "http://portal.test/sites/maps")
            {
                PersonalizedConnections = "<ArrayOfConnection xmlns=\"http://schemas.datacontract.org/2004/07/ESRI.ArcGIS.Mapping.Core\" />"
            };
            Assert.Empty(getConnections(first));
            // This connection is added after the read; SerializeConnections below must include it.
            first.AddConnection(new Connection { Name = "Parcels", Url = "http://gis.test/arcgis/rest/services", ConnectionType = ConnectionType.ArcGisServer });

            // The second provider is built only from the first provider's serialized text, so the
            // read-back shows whether the run-time addition survived serialization.
            var second = new SharePointConnectionsProvider("http://portal.test", "http://portal.test/sites/maps")
            {
                PersonalizedConnections = first.SerializeConnections()
            };
            // Single also proves that no current-site connection is prepended to personalized
            // connections.
            var connection = Assert.Single(getConnections(second));
            Assert.Equal("Parcels", connection.Name);
            Assert.Equal("http://gis.test/arcgis/rest/services", connection.Url);
            Assert.Equal(ConnectionType.ArcGisServer, connection.ConnectionType);
        }

        [Fact]
        public void UnreadablePersonalizedConnectionsFail()
        {
            // Text that is not well-formed XML, so reading the personalized connections has to
            // fail.
            var provider = new SharePointConnectionsProvider("http://portal.test", "http://portal.test/sites/maps") { PersonalizedConnections = "<not-connections" };
            Exception failure = null;
            bool completed = false;
            provider.GetConnectionsCompleted += (s, e) => completed = true;
            provider.GetConnectionsFailed += (s, e) => failure = e.Exception;
            // The checks follow with no wait. The failure must therefore be raised before
            // GetConnectionsAsync returns, and the completion event must not be raised at all.
            provider.GetConnectionsAsync(null);

            Assert.NotNull(failure);
            Assert.False(completed);
        }
    }
}
