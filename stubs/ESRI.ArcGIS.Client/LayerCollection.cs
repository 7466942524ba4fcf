// Stand-in for the mapping client API: the layers of a map, in drawing order.
namespace ESRI.ArcGIS.Client
{
    using System.Collections.ObjectModel;

    public class LayerCollection : ObservableCollection<Layer>
    {
    
        /// <summary>
        /// The layer with the given ID, or null.
        /// </summary>
        public Layer this[string id]
        {
            get { return System.Linq.Enumerable.FirstOrDefault(this, l => l.ID == id); }
        }
}
}
