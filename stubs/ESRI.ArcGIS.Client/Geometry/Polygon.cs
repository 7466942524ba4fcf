// Stand-in for the mapping client API: a polygon geometry made of rings.
namespace ESRI.ArcGIS.Client.Geometry
{
    using System.Collections.ObjectModel;

    public class Polygon : Geometry
    {
        public ObservableCollection<PointCollection> Rings { get; set; } = new ObservableCollection<PointCollection>();
    }
}
