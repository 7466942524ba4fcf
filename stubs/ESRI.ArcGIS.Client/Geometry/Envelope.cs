// Stand-in for the mapping client API: a rectangle given by its corners, also the extent of any geometry.
namespace ESRI.ArcGIS.Client.Geometry
{
    using System.Collections.Generic;
    using System.Linq;

    public class Envelope : Geometry
    {
        public Envelope() { }

        public Envelope(double xmin, double ymin, double xmax, double ymax)
        {
            XMin = xmin;
            YMin = ymin;
            XMax = xmax;
            YMax = ymax;
        }

        public double XMin { get; set; }

        public double YMin { get; set; }

        public double XMax { get; set; }

        public double YMax { get; set; }

        public MapPoint GetCenter()
        {
            return new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);
        }

        internal static Envelope Around(Geometry geometry)
        {
            if (geometry is Envelope envelope)
                return new Envelope(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax) { SpatialReference = envelope.SpatialReference };
            IEnumerable<MapPoint> points = null;
            if (geometry is MapPoint point)
                points = new[] { point };
            else if (geometry is Polyline polyline)
                points = polyline.Paths.SelectMany(p => p);
            else if (geometry is Polygon polygon)
                points = polygon.Rings.SelectMany(r => r);
            var list = points == null ? new List<MapPoint>() : points.ToList();
            if (list.Count == 0)
                return null;
            return new Envelope(list.Min(p => p.X), list.Min(p => p.Y), list.Max(p => p.X), list.Max(p => p.Y)) { SpatialReference = geometry.SpatialReference };
        }
    
        /// <summary>
        /// The envelope with the two points as opposite corners.
        /// </summary>
        public Envelope(MapPoint point1, MapPoint point2)
            : this(System.Math.Min(point1.X, point2.X), System.Math.Min(point1.Y, point2.Y), System.Math.Max(point1.X, point2.X), System.Math.Max(point1.Y, point2.Y))
        {
            SpatialReference = point1.SpatialReference;
        }

        public double Width
        {
            get { return XMax - XMin; }
        }

        public double Height
        {
            get { return YMax - YMin; }
        }
}
}
