// Tests of the SharePoint location-providers configuration: the site's global providers plus the custom ones stored here.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using Xunit;

namespace Tests.ClientCore
{
    public class SharePointLocationProvidersConfigurationTests
    {
        private const string GlobalConfig =
            "<LocationProviders><Coordinates><ID>xy</ID><DisplayName>Coordinates</DisplayName>"
            + "<Fields><Field><Name>X</Name></Field><Field><Name>Y</Name></Field></Fields></Coordinates></LocationProviders>";

        [Fact]
        public void StoredCustomProvidersComeBackAfterTheSitesProviders()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var http = new HttpListener();
            http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            http.Start();
            var server = new Thread(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext context;
                    try { context = http.GetContext(); } catch { return; }
                    bool found = context.Request.Url.AbsolutePath == "/config/LocationProviders.xml";
                    context.Response.StatusCode = found ? 200 : 404;
                    byte[] body = Encoding.UTF8.GetBytes(found ? GlobalConfig : "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                var configuration = SharePointLocationProvidersConfiguration.Instance;
                configuration.StoreCustomLocationProviderInfos(new LocationProviderInfo[]
                {
                    new PlaceNameLookupInfo { Id = "parcels", DisplayName = "Parcels", Source = "http://gis.test/parcels", MinScale = "5000", IsCustom = true,
                        Fields = new List<LocationProviderField> { new LocationProviderField { Name = "APN", DisplayName = "Parcel number" } } },
                    new CoordinatesInfo { Id = "notCustom", IsCustom = false }
                });

                IList<LocationProviderInfo> result = null;
                var done = new ManualResetEvent(false);
                configuration.GetLocationProviderInfos(string.Format("http://127.0.0.1:{0}/config", port), providers => { result = providers; done.Set(); });
                Assert.True(done.WaitOne(20000));

                Assert.Equal(new[] { "xy", "parcels" }, result.Select(p => p.Id).ToArray());
                var custom = Assert.IsType<PlaceNameLookupInfo>(result[1]);
                Assert.True(custom.IsCustom);
                Assert.Equal("http://gis.test/parcels", custom.Source);
                Assert.Equal("5000", custom.MinScale);
                Assert.Equal("APN", custom.Fields.Single().Name);
                Assert.False(result[0].IsCustom);
            }
            finally
            {
                http.Stop();
            }
        }
    }
}
