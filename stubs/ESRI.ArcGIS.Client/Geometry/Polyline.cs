// Stand-in for the mapping client API: a polyline geometry made of paths.
namespace ESRI.ArcGIS.Client.Geometry
{
    using System.Collections.ObjectModel;

    public class Polyline : Geometry
    {
        public ObservableCollection<PointCollection> Paths { get; set; } = new ObservableCollection<PointCollection>();
    }
}
