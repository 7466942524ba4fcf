/*
 * A serializable record for a list item, holding an ID, a Url and a dictionary of attribute values
 * keyed by name. SetAttribute is the only member that raises PropertyChanged, and it passes the
 * attribute key as the property name. Replacing Attributes or changing the dictionary directly
 * raises no event.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// This class represents entities in a SharePoint list.
    /// </summary>
    [DataContract]
    public class SharePointListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the ID of the item.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the Url of the item.
        /// </summary>
        [DataMember]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the attributes, a Dictionary mapping each indentifier to its respective value.
        /// </summary>
        [DataMember]
        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private Dictionary<string, object> _attributes;

        /// <summary>
        /// Initializes a new instance of the SharePointListItem class.
        /// </summary>
        public SharePointListItem()
        {
            // Starts with an empty dictionary so SetAttribute works on a new item; data contract
            // deserialization does not run this constructor, so a deserialized item gets its
            // dictionary only from the serialized data.
            _attributes = new Dictionary<string, object>();
        }

        /// <summary>
        /// Adds or replaces an attribute value.
        /// </summary>
        /// <param name="key">a string identifying the attribute</param>
        /// <param name="value"> the value of the attribute</param>
        public void SetAttribute(string key, object value)
        {
            // A new key is added and an existing key is overwritten, so setting the same key twice
            // never throws; a null key throws from the dictionary.
            if (!this._attributes.ContainsKey(key))
            {
                this._attributes.Add(key, value);
            }
            else
            {
                this._attributes[key] = value;
            }

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(key));
            }
        }
    }
}
