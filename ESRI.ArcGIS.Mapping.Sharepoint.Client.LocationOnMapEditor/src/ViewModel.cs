/*
 * Holds the single shared state of the location-column editor and turns the chosen mapping into
 * JSON for a hidden page input. Callers reach it through the lazily created Instance, fill Fields,
 * and choose between the coordinate and shape mappings, whose own change events are passed on as
 * changes of this object. UpdateLocationConfiguration copies the selected mapping into
 * LocationFieldConfiguration when it is configured, clears the other one, and writes the
 * serialized result to the input named by HiddenLocationFieldConfigurationFieldClientID, so that
 * ID must be set first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.Sharepoint.Client.LocationOnMapEditor
{
  // ====================== ViewModel ======================
  public class ViewModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Created on the first read of Instance and then kept for the rest of the application's life.
    /// </summary>
    private static ViewModel _instance;
    private List<FieldInfo> _fields = new List<FieldInfo>();
    private LocationFieldConfiguration _fieldConf = new LocationFieldConfiguration();
    private bool useCoordinateColumns;
    private CoordinateFieldsMapping coordinateFieldsMapping;
    private ShapeFieldMapping shapeFieldMapping;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Private, so Instance is the only way to get an object.
    /// </summary>
    private ViewModel() { }

    public static ViewModel Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new ViewModel();
        }
        return _instance;
      }
    }

    [DataMember]
    public List<FieldInfo> Fields
    {
      get { return _fields; }
      set
      {
        // Only assigning a different list object raises a change; adding to or removing from the
        // current list raises nothing.
        if (!ReferenceEquals(_fields, value))
        {
          _fields = value;
          OnPropertyChanged("Fields");
        }
      }
    }

    [DataMember]
    public LocationFieldConfiguration LocationFieldConfiguration
    {
      get { return _fieldConf; }
      set
      {
        if (!ReferenceEquals(_fieldConf, value))
        {
          _fieldConf = value;
          OnPropertyChanged("LocationFieldConfiguration");
        }
      }
    }

    //  =======================  Not serialized proeprties =====================
    public string StartupConfigurationStoreFileUrl { get; set; }
    public string SiteUrl { get; set; }
    public string RootSiteUrl { get; set; }
    public string HiddenLocationFieldConfigurationFieldClientID { get; set; }
    public ConfigurationStore ConfigurationStore { get; set; }

    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public bool UseCoordinateColumns
    {
      get { return useCoordinateColumns; }
      set
      {
        if (this.useCoordinateColumns != value)
        {
          useCoordinateColumns = value;
          OnPropertyChanged("UseCoordinateColumns");
        }
      }
    }

    public CoordinateFieldsMapping CoordinateFieldsMapping
    {
      get
      {
        if (coordinateFieldsMapping == null)
        {
          coordinateFieldsMapping = new CoordinateFieldsMapping();
          // Any change inside the mapping is reported as a change of CoordinateFieldsMapping so
          // bindings on this view model refresh; the handler is attached once because the object
          // is created once.
          coordinateFieldsMapping.PropertyChanged += (s, e) => OnPropertyChanged("CoordinateFieldsMapping");
        }
        return coordinateFieldsMapping;
      }
    }

    public ShapeFieldMapping ShapeFieldMapping
    {
      get
      {
        if (shapeFieldMapping == null)
        {
          shapeFieldMapping = new ShapeFieldMapping();
          shapeFieldMapping.PropertyChanged += (s, e) => OnPropertyChanged("ShapeFieldMapping");
        }
        return shapeFieldMapping;
      }
    }
    //  ======================= /Not serialized proeprties =====================

    public void UpdateLocationConfiguration()
    {
      // Without a target input ID nothing is serialized or written, so the call does nothing.
      if (!string.IsNullOrEmpty(this.HiddenLocationFieldConfigurationFieldClientID))
      {
        if (UseCoordinateColumns)
        {
          // Only one kind of mapping ever reaches the JSON; for example, coordinate mode with
          // IsConfigured false saves both mappings as null.
          LocationFieldConfiguration.ShapeFieldMapping = null;
          LocationFieldConfiguration.CoordinateFieldsMapping = this.CoordinateFieldsMapping.IsConfigured ? this.CoordinateFieldsMapping : null;
        }
        else
        {
          LocationFieldConfiguration.CoordinateFieldsMapping = null;
          LocationFieldConfiguration.ShapeFieldMapping = this.ShapeFieldMapping.IsConfigured ? this.ShapeFieldMapping : null;
        }

        // Each call replaces the input's value with the full JSON, so the last call wins.
        App.SetValueInHiddentInputElement(this.HiddenLocationFieldConfigurationFieldClientID, ESRI.ArcGIS.Mapping.Core.JsonSerializer.Serialize<LocationFieldConfiguration>(LocationFieldConfiguration));
      }
    }
  }
}
