// Stand-in for the mapping framework's enrichment client: a variable requested from the service.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    public class EnrichmentAttribute
    {
        public EnrichmentAttribute(string id, string alias, string type)
        {
            Id = id;
            Alias = alias;
            Type = type;
        }

        public string Id { get; private set; }

        public string Alias { get; private set; }

        public string Type { get; private set; }
    }
}
