// Stand-in for the mapping client API: a point geometry.
namespace ESRI.ArcGIS.Client.Geometry
{
    public class MapPoint : Geometry
    {
        public MapPoint() { }

        public MapPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public MapPoint(double x, double y, SpatialReference spatialReference)
            : this(x, y)
        {
            SpatialReference = spatialReference;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
