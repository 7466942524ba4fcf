// Stand-in for the mapping framework's enrichment client: the enriched features, or the service's error text.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    public class GeoEnrichmentResult
    {
        public string Error { get; set; }

        public Feature[] Features { get; set; }
    }
}
