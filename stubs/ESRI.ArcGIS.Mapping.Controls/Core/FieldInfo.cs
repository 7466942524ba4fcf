// Stand-in for the mapping framework: a layer field as configured for display.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class FieldInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private string displayName;
        private bool visibleOnMapTip;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; OnPropertyChanged("DisplayName"); }
        }

        [DataMember]
        public ESRI.ArcGIS.Client.Extensibility.FieldType FieldType { get; set; }

        [DataMember]
        public bool VisibleOnMapTip
        {
            get { return visibleOnMapTip; }
            set { visibleOnMapTip = value; OnPropertyChanged("VisibleOnMapTip"); }
        }

        [System.Runtime.Serialization.DataMember]
        public bool VisibleInAttributeDisplay { get; set; } = true;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
