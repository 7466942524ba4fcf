// Stand-in for the mapping client API: the base of every map layer (a DependencyObject, since attached properties are set on it).
namespace ESRI.ArcGIS.Client
{
    using System.Windows;

    public abstract class Layer : DependencyObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The layer's id in the map.
        /// </summary>
        public string ID { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>
        /// How opaque the layer is drawn, from 0 (transparent) to 1.
        /// </summary>
        public double Opacity { get; set; } = 1;

        /// <summary>
        /// The spatial reference of the layer's data once it is initialized.
        /// </summary>
        public ESRI.ArcGIS.Client.Geometry.SpatialReference SpatialReference { get; set; }

        /// <summary>
        /// The error that stopped the layer from initializing, or null.
        /// </summary>
        public System.Exception InitializationFailure { get; set; }

        public bool IsInitialized { get; private set; }

        public event System.EventHandler<System.EventArgs> Initialized;

        /// <summary>
        /// Marks the layer initialized and raises Initialized; a layer overrides it to load its data first.
        /// </summary>
        public virtual void Initialize()
        {
            IsInitialized = true;
            var handler = Initialized;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }
    
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
}
}
