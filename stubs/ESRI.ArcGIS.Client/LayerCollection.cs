// Stand-in for the mapping client API: the layers of a map, in drawing order. A layer added is initialized (loads its
// data) unless it already is.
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

        /// <summary>
        /// Raised once every layer of the collection has initialized (right away for layers already initialized).
        /// </summary>
        public event System.EventHandler LayersInitialized
        {
            add
            {
                layersInitialized += value;
                checkInitialized();
            }
            remove { layersInitialized -= value; }
        }

        private System.EventHandler layersInitialized;

        protected override void InsertItem(int index, Layer item)
        {
            base.InsertItem(index, item);
            if (item != null && !item.IsInitialized)
            {
                item.Initialized += (o, e) => checkInitialized();
                item.Initialize();
            }
        }

        private void checkInitialized()
        {
            var handler = layersInitialized;
            if (handler != null && System.Linq.Enumerable.All(this, l => l == null || l.IsInitialized || l.InitializationFailure != null))
                handler(this, System.EventArgs.Empty);
        }
}
}
