// Stand-in for the mapping framework's pop-up configuration control: it shows a layer's pop-up settings (drawing them and
// reporting a changed display field is the framework's part, not rebuilt) and reports a changed setting by name.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Controls;
    using ESRI.ArcGIS.Client;

    public class MapTipsConfig : Control, INotifyPropertyChanged
    {
        private Layer layer;

        public Layer Layer
        {
            get { return layer; }
            set
            {
                layer = value;
                OnPropertyChanged("Layer");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler DisplayFieldChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
