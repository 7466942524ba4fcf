// Stand-in for the mapping framework's application view: the control that hosts the map, the side panels and the
// extensions. A view is a renderer and is not rebuilt: this one keeps what the hosting app hands it (providers,
// settings, extensions), holds the map, the selected layer and the loaded configuration, and raises its events
// when told to.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.DataSources;

    public class View : Control
    {
        private Layer selectedLayer;
        private string mapConfiguration;

        public View()
        {
            Instance = this;
            Map = new Map();
            ExtensionCommands = new ObservableCollection<ICommand>();
            ExtensionMapBehaviors = new ObservableCollection<Behavior<Map>>();
            MapContents = new MapContents();
            AttributeDisplay = new AttributeDisplay();
        }

        public static View Instance { get; private set; }

        public string BaseUrl { get; set; }

        public string ProxyUrl { get; set; }

        public bool IsEditMode { get; set; }

        public LayoutFileProvider LayoutProvider { get; set; }

        public ConfigurationStoreProvider ConfigurationStoreProvider { get; set; }

        public ConfigurationProvider ConfigurationProvider { get; set; }

        public ConnectionsProvider ConnectionsProvider { get; set; }

        public SymbolConfigProvider SymbolConfigProvider { get; set; }

        public DataSourceProvider DataSourceProvider { get; set; }

        public ThemeProvider ThemeProvider { get; set; }

        public ObservableCollection<ExtensionBehavior> ExtensionBehaviors { get; set; }

        public IEnumerable<string> ExtensionUrls { get; set; }

        public ExtensionsDataManager ExtensionsDataManager { get; set; }

        public bool AutoScrollRowOnMouseOver { get; set; }

        public bool FilterFeaturesOnMapExtentChanged { get; set; }

        public ApplicationColorSet ApplicationColorSet { get; set; }

        public ThemeColorSet ThemeColorSet { get; set; }

        public string ArcGISOnlineConnetion { get; set; }

        public string PrintPreviewDocumentLibraryUrl { get; set; }

        public string GeometryServiceUrl { get; set; }

        public ConfigurationStore ConfigurationStore { get; set; }

        public Map Map { get; private set; }

        public MapContents MapContents { get; private set; }

        public AttributeDisplay AttributeDisplay { get; private set; }

        public ObservableCollection<ICommand> ExtensionCommands { get; private set; }

        public ObservableCollection<Behavior<Map>> ExtensionMapBehaviors { get; private set; }

        /// <summary>
        /// The layer chosen in the map contents; setting it raises LayerSelected.
        /// </summary>
        public Layer SelectedLayer
        {
            get { return selectedLayer; }
            set
            {
                selectedLayer = value;
                EventHandler handler = LayerSelected;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler ConfigurationLoaded;

        public event EventHandler<BaseMapChangedEventArgs> CustomBaseMapChanged;

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler LayerSelected;

        /// <summary>
        /// Loads the application's tool panels from the tool panel configuration (XML).
        /// </summary>
        public void loadToolPanels(string toolPanelsXml)
        {
            ESRI.ArcGIS.Client.Application.ToolPanels.Current.LoadToolPanelsXml(toolPanelsXml);
        }

        /// <summary>
        /// Keeps the map configuration (map document XAML) the view shows and raises ConfigurationLoaded.
        /// </summary>
        public void LoadMapConfiguration(string configuration)
        {
            mapConfiguration = configuration;
            EventHandler handler = ConfigurationLoaded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public string GetMapConfiguration(bool includeExtensions)
        {
            return mapConfiguration;
        }

        /// <summary>
        /// The selected layer as a layer element of a map document, with the extra xml namespaces given (prefix, namespace).
        /// </summary>
        public string GetSelectedLayerConfiguration(Dictionary<string, string> extraNamespaces)
        {
            if (SelectedLayer == null)
                return null;
            Type type = SelectedLayer.GetType();
            string prefix = extraNamespaces == null ? null
                : extraNamespaces.Where(n => n.Value.StartsWith("clr-namespace:" + type.Namespace + ";", StringComparison.Ordinal)).Select(n => n.Key).FirstOrDefault();
            string name = prefix == null ? type.Name : prefix + ":" + type.Name;
            string namespaces = extraNamespaces == null ? string.Empty
                : string.Concat(extraNamespaces.Select(n => string.Format(" xmlns:{0}=\"{1}\"", n.Key, n.Value)));
            return string.Format("<{0} ID=\"{1}\"{2} />", name, SelectedLayer.ID, namespaces);
        }

        public void SaveExtensionsConfigData()
        {
        }

        public void ChangeBaseMap(BaseMapInfo baseMapInfo)
        {
            EventHandler<BaseMapChangedEventArgs> handler = CustomBaseMapChanged;
            if (handler != null)
                handler(this, new BaseMapChangedEventArgs { BaseMapInfo = baseMapInfo });
        }

        /// <summary>
        /// The behavior an extension behavior stands for: the one already made for it, else a new instance of the type
        /// its CommandValueId names ("Type=...;Assembly=...") among the loaded extension behaviors.
        /// </summary>
        public Behavior<Map> getMapBehaviorForExtensionBehavior(ExtensionBehavior extensionBehavior)
        {
            if (extensionBehavior == null)
                return null;
            if (extensionBehavior.MapBehavior != null)
                return extensionBehavior.MapBehavior;
            if (string.IsNullOrEmpty(extensionBehavior.CommandValueId))
                return null;
            string[] parts = extensionBehavior.CommandValueId.Split(';');
            string typeName = parts[0].Replace("Type=", "");
            Behavior<Map> known = ExtensionMapBehaviors.FirstOrDefault(b => b != null && b.GetType().FullName == typeName);
            return known == null ? null : Activator.CreateInstance(known.GetType()) as Behavior<Map>;
        }

        public void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChangedEventHandler handler = SelectionChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
