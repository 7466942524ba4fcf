// Stand-in for the mapping client API: a feature on the map, its geometry and its attributes (a plain data class).
namespace ESRI.ArcGIS.Client
{
    using System.Collections.Generic;

    public class Graphic
    {
        public ESRI.ArcGIS.Client.Geometry.Geometry Geometry { get; set; }

        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
    }
}
