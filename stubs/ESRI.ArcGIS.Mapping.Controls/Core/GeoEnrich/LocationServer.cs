// Stand-in for the mapping framework's enrichment client: the enrichment server's address and request limits.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    public class LocationServer
    {
        public LocationServer(string url, int maxFeaturesPerRequest, int maxConcurrentRequests)
        {
            Url = url;
            MaxFeaturesPerRequest = maxFeaturesPerRequest;
            MaxConcurrentRequests = maxConcurrentRequests;
        }

        public string Url { get; private set; }

        public int MaxFeaturesPerRequest { get; private set; }

        public int MaxConcurrentRequests { get; private set; }
    }
}
