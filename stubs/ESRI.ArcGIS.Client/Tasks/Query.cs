// Stand-in for the mapping client API: the parameters of a feature query.
namespace ESRI.ArcGIS.Client.Tasks
{
    using ESRI.ArcGIS.Client.Geometry;

    public class Query
    {
        public string Where { get; set; }

        public SpatialReference OutSpatialReference { get; set; }

        public bool ReturnGeometry { get; set; }

        public OutFields OutFields { get; set; } = new OutFields();
    }
}
