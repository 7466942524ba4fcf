// Stand-in for the mapping framework's enrichment client: what to enrich, with which packs and variables.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client.Geometry;

    public class GeoEnrichmentParameters
    {
        public List<string> EnrichmentPacks { get; } = new List<string>();

        public BufferedStudyArea StudyAreaOptions { get; set; }

        public Feature[] Features { get; set; }

        public SpatialReference InSR { get; set; }

        public SpatialReference OutSR { get; set; }

        public string UseData { get; set; }

        public List<EnrichmentAttribute> EnrichmentAttributes { get; } = new List<EnrichmentAttribute>();
    }
}
