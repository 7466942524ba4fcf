// Stand-in for the mapping client API: the points of a path or ring.
namespace ESRI.ArcGIS.Client.Geometry
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class PointCollection : ObservableCollection<MapPoint>
    {
        public PointCollection() { }

        public PointCollection(IEnumerable<MapPoint> points) : base(points) { }
    }
}
