/*
 * Holds the settings of a location column and raises change notifications so bound editors stay
 * current. It can be filled from a field's schema XML: the constructor reads a JSON string out of
 * the XML and deserializes it into a second instance. It then copies the map-size, zoom, tolerance
 * and field-mapping settings across. Nested coordinate and shape mappings are watched, and a
 * change inside either one is reported as a change of the owning property. GetZoomWidthInMeters
 * turns the zoom width and its unit into metres.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.PlaceNameLookup;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{   
    /// <summary>
    /// Only members marked DataMember take part in data contract serialization.
    /// </summary>
    [DataContract]
    public class LocationFieldConfiguration : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults stay in place unless a setter or a successful schema parse changes them.
        /// The unit fields start at the enum's zero value.
        /// </summary>
        private double _zoomWidth = 1000, _toleranceWidth = 20,
                       _mapWidth = 400, _mapHeight = 400;
        private DistanceUnit _zoomWidthUnit, _toleranceWidthUnit;
        private CoordinateFieldsMapping _coordinateFieldsMapping;
        private ShapeFieldMapping shapeFieldMapping;
        private bool _createFieldsAutomatically;
        private LocatorInfo _locatorInfo;
        private PlaceNameLookupInfo _placeNameLookupInfo;
        private int _wkid;
        private string _geometryServiceUrl;
        private AddressFieldsMappingCollection _addressFieldsMapping;

        private WorkflowOptions _workflowOptions;
                
        public LocationFieldConfiguration()
        {
        }

        /// <summary>
        /// An empty or unreadable schema leaves every setting at its default, because
        /// PopulateFromSchemaXml swallows parse and deserialization errors.
        /// </summary>
        public LocationFieldConfiguration(string schemaXml)
        {
            PopulateFromSchemaXml(schemaXml);
        }

        [DataMember]
        public double ZoomWidth
        {
            get { return _zoomWidth; }
            set
            {
                // The event is raised only when the value actually changes. Assigning the same
                // width again is silent.
                if (_zoomWidth != value)
                {
                    _zoomWidth = value;
                    OnPropertyChanged("ZoomWidth");
                }
            }
        }

        [DataMember]
        public DistanceUnit ZoomWidthUnit
        {
            get { return _zoomWidthUnit; }
            set
            {
                // Unlike the width setters, this raises PropertyChanged on every assignment, even
                // when the unit is unchanged.
                _zoomWidthUnit = value;
                OnPropertyChanged("ZoomWidthUnit");
            }
        }
        
        [DataMember]
        public double ReverseGeocodeTolerance
        {
            get { return _toleranceWidth; }
            set
            {
                if (_toleranceWidth != value)
                {
                    _toleranceWidth = value;
                    OnPropertyChanged("ReverseGeocodeTolerance");
                }
            }
        }

        [DataMember]
        public DistanceUnit ReverseGeocodeToleranceUnit
        {
            get { return _toleranceWidthUnit; }
            set
            {
                _toleranceWidthUnit = value;
                OnPropertyChanged("ReverseGeocodeToleranceUnit");
            }
        }

        [DataMember]
        public double MapWidth
        {
            get { return _mapWidth; }
            set
            {
                if (_mapWidth != value)
                {
                    _mapWidth = value;
                    OnPropertyChanged("MapWidth");
                }
            }
        }

        [DataMember]
        public double MapHeight
        {
            get { return _mapHeight; }
            set
            {
                if (_mapHeight != value)
                {
                    _mapHeight = value;
                    OnPropertyChanged("MapHeight");
                }
            }
        }

        [DataMember]
        public CoordinateFieldsMapping CoordinateFieldsMapping
        {
            get { return _coordinateFieldsMapping; }
            set
            {
                // The handler is moved from the old mapping to the new one. Without this, a
                // replaced mapping would keep raising change events for this object. Null is
                // accepted and simply stops the forwarding.
                if (!ReferenceEquals(_coordinateFieldsMapping, value))
                {
                    if (null != _coordinateFieldsMapping)
                    {
                        _coordinateFieldsMapping.PropertyChanged -= _coordinateFieldsMapping_PropertyChanged;
                    }
                    _coordinateFieldsMapping = value;
                    if (null != _coordinateFieldsMapping)
                    {
                        _coordinateFieldsMapping.PropertyChanged += _coordinateFieldsMapping_PropertyChanged;
                    }

                    OnPropertyChanged("CoordinateFieldsMapping");
                }
            }
        }

        [DataMember]
        public ShapeFieldMapping ShapeFieldMapping
        {
            get { return shapeFieldMapping; }
            set
            {
                // Same hand-over of the change handler as for CoordinateFieldsMapping, here for
                // the shape mapping.
                if (!ReferenceEquals(shapeFieldMapping, value))
                {
                    if (null != shapeFieldMapping)
                    {
                        shapeFieldMapping.PropertyChanged -= ShapeFieldMappingPropertyChanged;
                    }
                    shapeFieldMapping = value;
                    if (null != shapeFieldMapping)
                    {
                        shapeFieldMapping.PropertyChanged += ShapeFieldMappingPropertyChanged;
                    }

                    OnPropertyChanged("ShapeFieldMapping");
                }
            }
        }

        [DataMember]
        public bool CreateFieldsAutomatically
        {
            get { return _createFieldsAutomatically; }
            set
            {
                if (_createFieldsAutomatically != value)
                {
                    _createFieldsAutomatically = value;
                    OnPropertyChanged("CreateFieldsAutomatically");
                }
            }
        }

        [DataMember]
        public LocatorInfo LocatorInfo
        {
            get { return _locatorInfo; }
            set
            {
                // Only a different object instance counts as a change. Changing fields inside the
                // same LocatorInfo raises nothing here.
                if (!ReferenceEquals(_locatorInfo, value))
                {
                    _locatorInfo = value;
                    OnPropertyChanged("LocatorInfo");
                }
            }
        }

        [DataMember]
        public PlaceNameLookupInfo PlaceNameLookupInfo
        {
            get { return _placeNameLookupInfo; }
            set
            {
                if (!ReferenceEquals(_placeNameLookupInfo, value))
                {
                    _placeNameLookupInfo = value;
                    OnPropertyChanged("PlaceNameLookupInfo");
                }
            }
        }

        [DataMember]
        public int Wkid
        {
            get { return _wkid; }
            set
            {
                if (_wkid != value)
                {
                    _wkid = value;
                    OnPropertyChanged("Wkid");
                }
            }
        }

        [DataMember]
        public string GeometryServiceUrl
        {
            get { return _geometryServiceUrl; }
            set
            {
                if (_geometryServiceUrl != value)
                {
                    _geometryServiceUrl = value;
                    OnPropertyChanged("GeometryServiceUrl");
                }
            }
        }

        [DataMember]
        public AddressFieldsMappingCollection AddressFieldsMapping
        {
            get
            {
                // The getter never returns null: a missing collection, including one set to null,
                // is replaced by an empty one without raising PropertyChanged.
                if (null == _addressFieldsMapping)
                {
                    _addressFieldsMapping = new AddressFieldsMappingCollection();
                }
                return _addressFieldsMapping;
            }
            set
            {
                if (!ReferenceEquals(_addressFieldsMapping, value))
                {
                    _addressFieldsMapping = value;
                    OnPropertyChanged("AddressFieldsMapping");
                }
            }
        }

        [DataMember]
        public WorkflowOptions WorkflowOptions
        {
            // Created lazily on first read, so callers always get an instance.
            get { if (_workflowOptions == null) _workflowOptions = new WorkflowOptions(); return _workflowOptions; }
            set { _workflowOptions = value; }
        }

        /// <summary>
        /// Example: ZoomWidth 2 in Miles gives 2 × 1609.344 = 3218.688; 500 in Feet gives 152.4.
        /// Any other unit falls through and returns the raw width unchanged.
        /// </summary>
        public double GetZoomWidthInMeters()
        {
            switch (ZoomWidthUnit)
            {
                case DistanceUnit.Meters:
                    return ZoomWidth;
                case DistanceUnit.Kilometers:
                    return ZoomWidth * 1000;
                case DistanceUnit.Miles:
                    return ZoomWidth * 1609.344;
                case DistanceUnit.Feet:
                    return ZoomWidth * 0.3048;
            }
            return ZoomWidth;
        }

        /// <summary>
        /// Any inner property change, whichever one it is, is reported as a change of the whole
        /// CoordinateFieldsMapping.
        /// </summary>
        private void _coordinateFieldsMapping_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CoordinateFieldsMapping"));
            }
        }

        private void ShapeFieldMappingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ShapeFieldMapping"));
            }
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising is skipped when nobody is subscribed. During construction there are no
        /// subscribers yet, so the schema copy raises nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        
        /// <summary>
        /// The JSON is taken from the nested Customization property value when that element exists.
        /// Otherwise it comes from the root Field element's LocationFieldConfiguration attribute.
        /// </summary>
        private void PopulateFromSchemaXml(string schemaXML)
        {
            if (!string.IsNullOrEmpty(schemaXML))
            {
                try
                {
                    var xDoc = XDocument.Parse(schemaXML);
                    if (null != xDoc)
                    {
                        // The path is absolute, so the root element must be Field; the first
                        // matching Value element is used.
                        string xPath = "/Field/Customization/ArrayOfProperty/Property/Value";
                        var element = xDoc.XPathSelectElement(xPath);
                        var jsonSchema = "";
                        if (null != element)
                        {
                            // Value is the element's full text content, which is expected to be
                            // the serialized configuration.
                            jsonSchema = element.Value;
                        }
                        else
                        {
                            element = xDoc.XPathSelectElement("/Field");
                            if (null != element)
                            {
                                jsonSchema = element.Attribute("LocationFieldConfiguration").Value;
                            }
                        }
                        // When no JSON was found, nothing is copied and the defaults stay.
                        if (jsonSchema != "")
                        {
                            // Any exception thrown from here on is caught below. Settings already
                            // copied before it are kept.
                            var configuredSchema = JsonSerializer.Deserialize<LocationFieldConfiguration>(jsonSchema);
                            
                            // Assigning through the properties also attaches the change handlers
                            // to the new mappings. Locator, place-name lookup, Wkid, geometry
                            // service URL, address mappings and CreateFieldsAutomatically are not
                            // copied.
                            this.CoordinateFieldsMapping = configuredSchema.CoordinateFieldsMapping;
                            this.ShapeFieldMapping = configuredSchema.ShapeFieldMapping;
                            ZoomWidth = configuredSchema.ZoomWidth;
                            ReverseGeocodeTolerance = configuredSchema.ReverseGeocodeTolerance;
                            MapWidth = configuredSchema.MapWidth;
                            MapHeight = configuredSchema.MapHeight;
                            ZoomWidthUnit = configuredSchema.ZoomWidthUnit;
                            ReverseGeocodeToleranceUnit = configuredSchema.ReverseGeocodeToleranceUnit;
                        }
                    }
                }
                catch { }
            }
        }
    }

}
