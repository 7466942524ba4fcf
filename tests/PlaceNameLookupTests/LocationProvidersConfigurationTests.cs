// Tests of the location provider configuration: download of the culture's file with its fallbacks, the user's
// custom providers merged in, and the custom providers stored and read back.
namespace PlaceNameLookupTests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;
    using ESRI.ArcGIS.Mapping.PlaceNameLookup;
    using Xunit;

    public class LocationProvidersConfigurationTests
    {
        /// <summary>
        /// Replaces the user's configuration store with a string field. A store writes the base
        /// class's XML into UserXml, and a later load reads it back as UserConfigXml, which the
        /// round-trip test depends on.
        /// </summary>
        class Configuration : LocationProvidersConfiguration
        {
            public string UserXml;
            protected override string UserConfigXml => UserXml;
            public override void StoreCustomLocationProviderInfos(IEnumerable<LocationProviderInfo> infos)
            {
                UserXml = StoreLocationProviderInfos(infos).ToString();
            }
        }

        /// <summary>
        /// One Coordinates and one PlaceNameLookup provider. CommonNames and RequiredFields are
        /// comma-separated lists, and the scales are plain text.
        /// </summary>
        const string GlobalXml = @"<LocationProviders>
  <Coordinates><ID>xy</ID><DisplayName>Coordinates</DisplayName><GeometryType>Point</GeometryType>
    <Fields><Field><Name>X</Name><Type>esriFieldTypeDouble</Type><CommonNames>x, lon, longitude</CommonNames></Field><Field><Name>Y</Name></Field></Fields>
    <RequiredFields><Fields>X, Y</Fields></RequiredFields></Coordinates>
  <PlaceNameLookup><ID>counties</ID><DisplayName>US Counties</DisplayName><GeometryType>Polygon</GeometryType><Source>Counties</Source>
    <MinimumScale>5000000</MinimumScale><MaximumScale>1000</MaximumScale>
    <Fields><Field><Name>NAME</Name></Field><Field><Name>STATE</Name></Field></Fields></PlaceNameLookup>
</LocationProviders>";

        /// <summary>
        /// A single GenerateAddresses provider, which the tests expect back as a custom Address
        /// entry.
        /// </summary>
        const string UserXml = @"<LocationProviders>
  <GenerateAddresses><ID>mine</ID><DisplayName>My addresses</DisplayName><Fields><Field><Name>Street</Name></Field></Fields></GenerateAddresses>
</LocationProviders>";

        /// <summary>
        /// Runs one load and waits for its callback, which may arrive on another thread. The de-DE
        /// culture is restored as soon as the call returns, so the de-DE file names expected below
        /// come from the culture in force during the call.
        /// </summary>
        static IList<LocationProviderInfo> Load(Configuration configuration, string baseUrl)
        {
            IList<LocationProviderInfo> result = null;
            var done = new ManualResetEvent(false);
            var saved = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                configuration.GetLocationProviderInfos(baseUrl, infos => { result = infos; done.Set(); });
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
            // Gives up after 20 seconds, so a callback that never comes fails the test instead of
            // hanging it.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)), "the callback was not called");
            return result;
        }

        /// <summary>
        /// Answers 200 with the XML only for the exact path; every other path gets otherStatus,
        /// which defaults to 404.
        /// </summary>
        static LocalHttpServer Serve(string path, string xml, int otherStatus = 404)
        {
            return new LocalHttpServer(r => r.Path == path ? Tuple.Create(200, xml) : Tuple.Create(otherStatus, "no"));
        }

        [Fact]
        public void GetLocationProviderInfos_ReadsCultureFileAndMergesCustomProviders()
        {
            using (var server = Serve("/config/LocationProviders.de-DE.xml", GlobalXml))
            {
                var infos = Load(new Configuration { UserXml = UserXml }, server.BaseUrl + "/config");

                // The culture-specific file exists, so exactly one request is made and no fallback
                // is tried.
                Assert.Equal(new[] { "/config/LocationProviders.de-DE.xml" }, server.Requests.Select(r => r.Path));
                // Downloaded providers come first in file order, followed by the custom ones.
                Assert.Equal(new[] { "xy", "counties", "mine" }, infos.Select(i => i.Id));
                Assert.Equal(new[] { LocationType.Coordinates, LocationType.Lookup, LocationType.Address }, infos.Select(i => i.LocationType).ToArray());
                Assert.Equal(new[] { false, false, true }, infos.Select(i => i.IsCustom));

                var xy = infos[0];
                Assert.Equal(new[] { "X", "Y" }, xy.Fields.Select(f => f.Name));
                // "x, lon, longitude" is split on commas and each part is trimmed.
                Assert.Equal(new[] { "x", "lon", "longitude" }, xy.Fields[0].CommonNames);
                Assert.Equal(new[] { "X", "Y" }, xy.RequiredFieldsRules.Single().Fields);
                var counties = (PlaceNameLookupInfo)infos[1];
                Assert.Equal("Counties", counties.Source);
                // Scales stay strings, exactly as written in the XML.
                Assert.Equal("5000000", counties.MinScale);
                Assert.Equal("1000", counties.MaxScale);
            }
        }

        [Fact]
        public void GetLocationProviderInfos_FallsBackToLanguageThenPlainFile()
        {
            // Only the plain file exists, so the de-DE and de requests both get 404.
            using (var server = Serve("/config/LocationProviders.xml", GlobalXml))
            {
                var infos = Load(new Configuration(), server.BaseUrl + "/config");

                Assert.Equal(new[] { "/config/LocationProviders.de-DE.xml", "/config/LocationProviders.de.xml", "/config/LocationProviders.xml" },
                    server.Requests.Select(r => r.Path));
                Assert.Equal(new[] { "xy", "counties" }, infos.Select(i => i.Id));
            }
        }

        [Fact]
        public void GetLocationProviderInfos_ServerErrorStillCallsBackWithCustomProviders()
        {
            // Every path answers 500. The single request shows that this error ends the fallback
            // chain, while the callback still delivers the custom providers.
            using (var server = Serve("/none", GlobalXml, otherStatus: 500))
            {
                var infos = Load(new Configuration { UserXml = UserXml }, server.BaseUrl + "/config");

                Assert.Single(server.Requests);
                Assert.Equal(new[] { "mine" }, infos.Select(i => i.Id));
            }
        }

        [Fact]
        public void StoreCustomLocationProviderInfos_RoundTripsCustomProviders()
        {
            // The download yields no providers, so only stored custom ones can come back.
            using (var server = Serve("/config/LocationProviders.de-DE.xml", "<LocationProviders/>"))
            {
                var custom = new PlaceNameLookupInfo
                {
                    Id = "parcels", DisplayName = "Parcels", GeometryType = "Polygon", Source = "http://example.invalid/FeatureServer/0",
                    MinScale = "250000", MaxScale = "500", IsCustom = true,
                    Fields = { new LocationProviderField { Name = "APN", DisplayName = "Parcel", Type = "esriFieldTypeString", CommonNames = new[] { "apn", "parcel" } } },
                    RequiredFieldsRules = new[] { new RequiredFieldsRule { Fields = new[] { "APN" } } }
                };
                // Stored next to the custom entry. Single below expects only the entry marked
                // IsCustom to be read back.
                var builtIn = new CoordinatesInfo { Id = "xy" };
                var configuration = new Configuration();
                configuration.StoreCustomLocationProviderInfos(new LocationProviderInfo[] { builtIn, custom });

                var info = (PlaceNameLookupInfo)Load(configuration, server.BaseUrl + "/config").Single();

                Assert.True(info.IsCustom);
                Assert.Equal(new object[] { "parcels", "Parcels", "Polygon", "http://example.invalid/FeatureServer/0", "250000", "500" },
                    new object[] { info.Id, info.DisplayName, info.GeometryType, info.Source, info.MinScale, info.MaxScale });
                var field = info.Fields.Single();
                Assert.Equal(new object[] { "APN", "Parcel", "esriFieldTypeString" }, new object[] { field.Name, field.DisplayName, field.Type });
                Assert.Equal(new[] { "apn", "parcel" }, field.CommonNames);
                Assert.Equal(new[] { "APN" }, info.RequiredFieldsRules.Single().Fields);
            }
        }
    }
}
