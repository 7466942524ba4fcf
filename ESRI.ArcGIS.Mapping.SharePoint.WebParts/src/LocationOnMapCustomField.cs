/*
 * The field type keeps its location configuration as a JSON string in the field attribute
 * "LocationFieldConfiguration". Pending JSON is also placed in a named thread data slot, which is
 * shared by every instance on the same thread, so OnAdded or OnUpdated can pick it up.
 * SetConfiguration and configuration property changes write to that slot. OnAdded and OnUpdated
 * read and clear it, write the attribute through the base class's non-public attribute methods,
 * and call Update. _preventUpdate keeps the OnUpdated of the same instance from doing this a
 * second time. The LocationFieldConfiguration property deserializes lazily and caches the result,
 * and SetConfiguration drops that cache.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.ComponentModel;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using System.Threading;
using System.Reflection;
using System.Xml.Serialization;
using ESRI.ArcGIS.Mapping.Core;


namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    /// <summary>
    /// A multi-line text field that is rendered as a location on a map.  The field keeps its
    /// location field configuration as a JSON string in a field attribute.
    /// </summary>
    public class LocationOnMapCustomField : SPFieldMultiLineText, ILocationOnMapCustomField
    {
        /// <summary>
        /// Parent field collection, handed to each rendering control as ListFields.
        /// </summary>
        private SPFieldCollection _fields = null;

        /// <summary>
        /// Set only by the two-argument constructor.
        /// </summary>
        private string _fieldName;
        /// <summary>
        /// _typeName and _displayName are set only by the three-argument constructor, and they are
        /// passed on to the rendering control. Otherwise they stay null.
        /// </summary>
        private string _typeName;
        private string _displayName;

        /// <summary>
        /// Avoids doing the lookup twice - once on add, and once on update. Unlike other fields, we are loading values
        /// from the DB and thus it's a waste of resources.
        /// </summary>
        private bool _preventUpdate = false; // internal use only

        /// <summary>
        /// Cached deserialized configuration. Null means the next read of
        /// LocationFieldConfiguration loads it again from the attribute.
        /// </summary>
        private LocationFieldConfiguration _locationFieldConfiguration = null;

        #region Constructor

        public LocationOnMapCustomField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
            
            this._fields = fields;
            this._fieldName = fieldName;

            // Reading the property here already loads the stored configuration, or creates a
            // default one, and subscribes to it so that later property changes are pushed into the
            // thread slot.
            LocationFieldConfiguration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
        }

        public LocationOnMapCustomField(SPFieldCollection fields, string typeName, string displayName)
            :base(fields, typeName, displayName)
        {
            _fields = fields;
            _typeName = typeName;
            _displayName = displayName;
            LocationFieldConfiguration.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
        }

        #endregion

        #region Thread Data Helper Methods

        /// <summary>
        /// Serializes the whole current configuration, not just the changed property, into the
        /// thread slot.
        /// </summary>
        void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetNamedThreadData("LocationFieldConfiguration", JsonSerializer.Serialize<LocationFieldConfiguration>(this.LocationFieldConfiguration));
        }

        private void SetNamedThreadData(string propertyName, object value)
        {
            // GetNamedDataSlot allocates the slot on first use. The stored value is visible only
            // to the current thread.
            Thread.SetData(Thread.GetNamedDataSlot(propertyName), value);
        }

        private object GetNamedThreadData(string propertyName)
        {
            return Thread.GetData(Thread.GetNamedDataSlot(propertyName));
        }

        private void ClearNamedThreadData(string propertyName)
        {
            Thread.FreeNamedDataSlot(propertyName);
        }

        #endregion

        #region Overrides

        public override void OnAdded(SPAddFieldOptions op)
        {
            // Set before Update so that an OnUpdated reaching this same instance does nothing.
            _preventUpdate = true;

            // The pending JSON is read and the slot is emptied right away, so the configuration is
            // applied only once. It is round-tripped through deserialize and serialize before it
            // is stored.
            object cfg = GetNamedThreadData("LocationFieldConfiguration");
            SetNamedThreadData("LocationFieldConfiguration", null);
            if (cfg != null)
            {
                LocationFieldConfiguration config = JsonSerializer.Deserialize<LocationFieldConfiguration>((string)cfg);
                if (config != null)
                {
                    //need to make a copy because we reference it for the getters
                    //need to store it as a string and not a XMLSerialized because props do not have soap serialization
                    //see http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.spfield.setattributes.aspx
                    SetFieldAttribute("LocationFieldConfiguration", JsonSerializer.Serialize<LocationFieldConfiguration>(config));
                }
            }

            // Update runs even when no configuration was pending.
            Update();
        }

        public override void OnUpdated()
        {
            // Does its work only the first time for this instance. After that the flag stays true,
            // and later OnUpdated calls return at once.
            if (!_preventUpdate)
            {
                _preventUpdate = true;

                object cfg = GetNamedThreadData("LocationFieldConfiguration");
                SetNamedThreadData("LocationFieldConfiguration", null);
                if (cfg != null)
                {
                    LocationFieldConfiguration config = 
                        JsonSerializer.Deserialize<LocationFieldConfiguration>((string)cfg);
                    if (config != null)
                    {
                        //need to make a copy because we reference it for the getters
                        //need to store it as a string and not a XMLSerialized because props do not have soap serialization
                        //see http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.spfield.setattributes.aspx
                        SetFieldAttribute("LocationFieldConfiguration", 
                            JsonSerializer.Serialize<LocationFieldConfiguration>(config));
                    }
                }

                Update();
            }
        }

        /// <summary>
        /// Calls the protected method
        /// </summary>
        private void SetFieldAttribute(string attribute, string value)
        {
            // Reflection finds the non-public instance method SetFieldAttributeValue by name and
            // invokes it with the attribute name and value.
            Type type = typeof(LocationOnMapCustomField);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo m = type.GetMethod("SetFieldAttributeValue", flags);
            m.Invoke(this, new object[] { attribute, value });
        }

        /// <summary>
        /// A custom property with the same name wins. Otherwise the value is read through the
        /// non-public GetFieldAttributeValue overload that takes a single string.
        /// </summary>
        public object GetFieldAttribute(string attribute)
        {
            if (GetCustomProperty(attribute) != null)
                return GetCustomProperty(attribute);

            Type type = typeof(LocationOnMapCustomField);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo m = type.GetMethod("GetFieldAttributeValue", flags, null, new Type[] { typeof(string) }, null);
            return m.Invoke(this, new object[] { attribute });
            
        }
        #endregion


        #region LocationFieldConfiguration

        public LocationFieldConfiguration LocationFieldConfiguration
        {
            get
            {
                // Loads only once per cache. A missing attribute gives a new default
                // configuration, and a present one is deserialized from its JSON string.
                if (_locationFieldConfiguration == null)
                {
                    object cfg = GetFieldAttribute("LocationFieldConfiguration");

                    if (cfg == null)
                    {
                        _locationFieldConfiguration = new LocationFieldConfiguration();
                    }
                    else
                    {
                        _locationFieldConfiguration = 
                            JsonSerializer.Deserialize<LocationFieldConfiguration>((string)cfg);
                    }
                }

                return _locationFieldConfiguration;
            }
            set
            {
                // The old object is unsubscribed so that its later changes no longer reach the
                // thread slot.
                if (_locationFieldConfiguration != null)
                    _locationFieldConfiguration.PropertyChanged -= Configuration_PropertyChanged;
                SetConfiguration(JsonSerializer.Serialize<LocationFieldConfiguration>(value));
                // The cache is assigned after SetConfiguration because SetConfiguration clears it.
                // In the other order the new value would be dropped and reloaded from the
                // attribute.
                _locationFieldConfiguration = value;
                if (value != null)
                    value.PropertyChanged += new PropertyChangedEventHandler(Configuration_PropertyChanged);
            }
        }

        public void SetConfiguration(string configurationJson)
        {
            // Null or empty JSON is ignored. Otherwise the JSON is queued in the thread slot for
            // OnAdded/OnUpdated, written to the attribute now, and the cache is dropped so the
            // next read reflects it.
            if (!string.IsNullOrEmpty(configurationJson))
            {
                SetNamedThreadData("LocationFieldConfiguration", configurationJson);
                SetFieldAttribute("LocationFieldConfiguration", configurationJson);
                _locationFieldConfiguration = null;
            }
        }

        #endregion

        #region RenderingControl

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                // A new control is built on every access and is bound to this field through its
                // internal name.
                BaseFieldControl ctl = new LocationOnMapCustomFieldWebControl()
                {
                    TypeName = _typeName,
                    DisplayName = _displayName,
                    ListFields = this._fields
                };
                ctl.FieldName = this.InternalName;
                return ctl;
            }
        }

        #endregion

        #region ILocationOnMapCustomField Members

        /// <summary>
        /// The explicit interface member exposes the field's SPField Id.
        /// </summary>
        Guid ILocationOnMapCustomField.Id
        {
            get { return this.Id; }
        }

        #endregion
    }
}
