// Tests of the SharePoint location-providers configuration: the site's global providers plus the custom ones stored here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using PlaceNameLookupTests;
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
            using (var server = new LocalHttpServer(r => r.Path == "/config/LocationProviders.xml" ? Tuple.Create(200, GlobalConfig) : Tuple.Create(404, "")))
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
                configuration.GetLocationProviderInfos(server.BaseUrl + "/config", providers => { result = providers; done.Set(); });
                Assert.True(done.WaitOne(20000));

                Assert.Equal(new[] { "xy", "parcels" }, result.Select(p => p.Id).ToArray());
                var custom = Assert.IsType<PlaceNameLookupInfo>(result[1]);
                Assert.True(custom.IsCustom);
                Assert.Equal("http://gis.test/parcels", custom.Source);
                Assert.Equal("5000", custom.MinScale);
                Assert.Equal("APN", custom.Fields.Single().Name);
                Assert.False(result[0].IsCustom);
            }
        }
    }
}
