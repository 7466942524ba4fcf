// Stand-in for the mapping framework's enrichment client: a location to enrich and the attributes it gets.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client.Geometry;

    public class Feature
    {
        public Geometry Geometry { get; set; }

        public IDictionary<string, object> Attributes { get; set; }
    }
}
