/*
 * Represents one list item as a dictionary of named attribute values, plus an ID, a URL and a map
 * geometry. Bindings are notified when a single attribute changes through SetAttribute.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Client.Geometry;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract]
    public class SharePointListItem : INotifyPropertyChanged
    {
        private Dictionary<string, object> _attributes;

        public SharePointListItem()
        {
            // Creating the dictionary here lets SetAttribute work on a new item without Attributes
            // being assigned first.
            _attributes = new Dictionary<string, object>();
        }

        [DataMember]
        public Dictionary<string, object> Attributes 
        {
            get
            {
                return _attributes;
            }
            // Replacing the whole dictionary raises no PropertyChanged, and a null value makes the
            // next SetAttribute call throw.
            set
            {
                _attributes = value;
            }
        }

        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string Url { get; set; }
        
        /// <summary>
        /// Adds the key if it is absent and overwrites it otherwise, then raises PropertyChanged
        /// with the key itself as the property name. For example, SetAttribute("Title", "A")
        /// followed by SetAttribute("Title", "B") leaves one entry holding "B" and raises two
        /// events named "Title". A null key throws from the dictionary.
        /// </summary>
        public void SetAttribute(string key, object value)
        {
            if (!_attributes.ContainsKey(key))
            {
                _attributes.Add(key, value);
            }
            else
            {
                _attributes[key] = value;
            }

            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(key));
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// lets wpf know someone updated an item in the Attributes collection, if someone updated the entire collection
        /// that is already handled, if someone does update an item manually we need to raise the PropertyChanged event or the 
        /// wpf control won't recognize the change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Used to indicate the edit mode of the item, whether it supposed to be updated or deleted
        /// </summary>
        internal RecordState RecordState { get; set; }

        /// <summary>
        /// The geometry of the related SharePoint List item rendered in ArcGIS
        /// </summary>
        [DataMember]
        public ESRI.ArcGIS.Client.Geometry.Geometry Geometry { get; set; }
    }
}
