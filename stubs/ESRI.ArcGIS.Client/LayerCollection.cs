// Stand-in for the mapping client API: the layers of a map, in drawing order.
namespace ESRI.ArcGIS.Client
{
    using System.Collections.ObjectModel;

    public class LayerCollection : ObservableCollection<Layer>
    {
    }
}
