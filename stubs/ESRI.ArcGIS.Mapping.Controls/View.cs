// Stand-in for the mapping framework's application view: the control that hosts the map, the side panels and the
// extensions. A view is a renderer and is not rebuilt: this one keeps what the hosting app hands it (providers,
// settings, extensions) and holds the map and the selected layer. Once loaded (the hosting app has set its providers
// by then) it reads the configuration store, the site theme's colours, the map (its layers move into the view's map),
// the extensions (attaching the stored map behaviors) and the connections, then raises ConfigurationLoaded. It writes
// the map, or the selected layer, back as XAML, and puts a chosen base map in place of the map's base map.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Xml;
    using System.Xml.Linq;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;
    using ESRI.ArcGIS.Client.Toolkit.DataSources;
    using ESRI.ArcGIS.Client.WebMap;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.DataSources;

    public class View : Control
    {
        private const string ClientNamespace = "http://schemas.esri.com/arcgis/client/2009";
        private Layer selectedLayer;
        private bool loadStarted;

        public View()
        {
            Instance = this;
            Map = new Map();
            ExtensionCommands = new ObservableCollection<ICommand>();
            ExtensionMapBehaviors = new ObservableCollection<Behavior<Map>>();
            MapContents = new MapContents();
            AttributeDisplay = new AttributeDisplay();
            Loaded += (o, e) => loadConfiguration();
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
        /// Loads, once, in turn: the configuration store (its geometry service projects the layers that follow), the
        /// theme colours, the map and the connections; a step that fails is logged and the next one runs.
        /// </summary>
        private void loadConfiguration()
        {
            if (loadStarted)
                return;
            loadStarted = true;
            if (ConfigurationStoreProvider == null)
            {
                loadTheme();
                return;
            }
            bool storeRead = false;
            ConfigurationStoreProvider.GetConfigurationStoreCompleted += (o, e) =>
            {
                // A provider may report again once it has read newer settings: the store is then replaced.
                ConfigurationStore = e.ConfigurationStore;
                GeometryServiceUrl = e.ConfigurationStore == null ? null : e.ConfigurationStore.GeometryService;
                if (!storeRead)
                {
                    storeRead = true;
                    loadTheme();
                }
            };
            ConfigurationStoreProvider.GetConfigurationStoreFailed += (o, e) =>
            {
                Logger.Instance.LogError(e.Exception);
                if (!storeRead)
                {
                    storeRead = true;
                    loadTheme();
                }
            };
            ConfigurationStoreProvider.GetConfigurationStoreAsync(null);
        }

        private void loadTheme()
        {
            if (ThemeProvider == null)
            {
                loadMap();
                return;
            }
            ThemeProvider.GetApplicationTheme(null,
                (o, e) =>
                {
                    ThemeColorSet = ThemeProvider.ThemeFile == null ? new ThemeColorSet() : readThemeColors(ThemeProvider.ThemeFile);
                    loadMap();
                },
                (o, e) =>
                {
                    Logger.Instance.LogError(e.Exception);
                    ThemeColorSet = new ThemeColorSet();
                    loadMap();
                });
        }

        private void loadMap()
        {
            if (ConfigurationProvider == null)
            {
                loadConnections();
                return;
            }
            ConfigurationProvider.GetConfigurationAsync(null,
                (o, e) =>
                {
                    showMap(e.Map);
                    loadExtensions();
                },
                (o, e) =>
                {
                    Logger.Instance.LogError(e.Exception);
                    loadExtensions();
                });
        }

        /// <summary>
        /// Takes the spatial reference, extent and layers of the map a map document describes into the view's map.
        /// </summary>
        private void showMap(Map map)
        {
            Map.SpatialReference = map.SpatialReference;
            Map.Extent = map.Extent;
            List<Layer> layers = map.Layers.ToList();
            map.Layers.Clear();
            Map.Layers.Clear();
            foreach (Layer layer in layers)
                Map.Layers.Add(layer);
        }

        /// <summary>
        /// Loads the extension assemblies, then makes the map behavior each stored extension behavior names, gives it
        /// its stored configuration and attaches it to the map when it is enabled.
        /// </summary>
        private void loadExtensions()
        {
            ExtensionsManager.LoadAllExtensions(ExtensionUrls, (o, e) => attachExtensionBehaviors(), (o, e) =>
            {
                Logger.Instance.LogError(e.Exception);
                attachExtensionBehaviors();
            });
            loadConnections();
        }

        private void attachExtensionBehaviors()
        {
            if (ExtensionBehaviors == null)
                return;
            foreach (ExtensionBehavior extensionBehavior in ExtensionBehaviors)
            {
                Behavior<Map> behavior = createMapBehavior(extensionBehavior.CommandValueId);
                if (behavior == null)
                {
                    Logger.Instance.LogError(new InvalidOperationException("No map behavior of type " + extensionBehavior.CommandValueId));
                    continue;
                }
                ISupportsConfiguration configurable = behavior as ISupportsConfiguration;
                if (configurable != null && ExtensionsDataManager != null)
                    configurable.LoadConfiguration(ExtensionsDataManager.GetExtensionDataForExtension(extensionBehavior.Command));
                extensionBehavior.MapBehavior = behavior;
                if (extensionBehavior.IsEnabled)
                    Interaction.GetBehaviors(Map).Add(behavior);
                ExtensionMapBehaviors.Add(behavior);
            }
        }

        /// <summary>
        /// A new instance of the map behavior type that a CommandValueId names ("Type=...;Assembly=..."), from the loaded
        /// assemblies; null when there is none.
        /// </summary>
        private static Behavior<Map> createMapBehavior(string commandValueId)
        {
            if (string.IsNullOrEmpty(commandValueId))
                return null;
            string[] parts = commandValueId.Split(';');
            if (parts.Length < 2)
                return null;
            string typeName = parts[0].Replace("Type=", "");
            string assemblyName = parts[1].Replace("Assembly=", "");
            Type type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName == assemblyName)
                .Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            return type == null ? null : Activator.CreateInstance(type) as Behavior<Map>;
        }

        private void loadConnections()
        {
            if (ConnectionsProvider == null)
            {
                onConfigurationLoaded();
                return;
            }
            ConnectionsProvider.GetConnectionsCompleted += (o, e) => onConfigurationLoaded();
            ConnectionsProvider.GetConnectionsFailed += (o, e) =>
            {
                Logger.Instance.LogError(e.Exception);
                onConfigurationLoaded();
            };
            ConnectionsProvider.GetConnectionsAsync(null);
        }

        private void onConfigurationLoaded()
        {
            EventHandler handler = ConfigurationLoaded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The twelve colours of a site theme file (an Office theme package: the colour scheme of theme/theme/theme1.xml).
        /// </summary>
        private static ThemeColorSet readThemeColors(byte[] themeFile)
        {
            XNamespace a = "http://schemas.openxmlformats.org/drawingml/2006/main";
            XElement scheme;
            using (var archive = new ZipArchive(new MemoryStream(themeFile), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = archive.Entries.First(en => en.FullName.StartsWith("theme/theme/", StringComparison.OrdinalIgnoreCase) && en.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
                using (Stream stream = entry.Open())
                    scheme = XDocument.Load(stream).Descendants(a + "clrScheme").First();
            }
            Func<string, System.Windows.Media.Color> color = name =>
            {
                XElement value = scheme.Element(a + name).Elements().First();
                string hex = (string)value.Attribute("lastClr") ?? (string)value.Attribute("val");
                return System.Windows.Media.Color.FromRgb(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16));
            };
            return new ThemeColorSet
            {
                TextBackgroundDark1 = color("dk1"),
                TextBackgroundLight1 = color("lt1"),
                TextBackgroundDark2 = color("dk2"),
                TextBackgroundLight2 = color("lt2"),
                Accent1 = color("accent1"),
                Accent2 = color("accent2"),
                Accent3 = color("accent3"),
                Accent4 = color("accent4"),
                Accent5 = color("accent5"),
                Accent6 = color("accent6"),
                Hyperlink = color("hlink"),
                FollowedHyperlink = color("folHlink"),
            };
        }

        /// <summary>
        /// The map as a map document (XAML): its spatial reference, extent and layers. Layers of the app's own types that
        /// cannot write themselves (ICustomLayer), such as connected layers, are left out; extensions are kept by the
        /// hosting app apart from the document.
        /// </summary>
        public string GetMapConfiguration(bool includeExtensions)
        {
            return writeXaml("esri", "Map", ClientNamespace, null, (writer, namespaces) =>
            {
                if (Map.SpatialReference != null)
                {
                    writer.WriteStartElement("esri", "Map.SpatialReference", ClientNamespace);
                    writer.WriteStartElement("esri", "SpatialReference", ClientNamespace);
                    if (!string.IsNullOrEmpty(Map.SpatialReference.WKT))
                        writer.WriteAttributeString("WKT", Map.SpatialReference.WKT);
                    else
                        writer.WriteAttributeString("WKID", Map.SpatialReference.WKID.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                if (Map.Extent != null)
                {
                    writer.WriteStartElement("esri", "Map.Extent", ClientNamespace);
                    writer.WriteStartElement("esri", "Envelope", ClientNamespace);
                    writer.WriteAttributeString("XMin", Map.Extent.XMin.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("YMin", Map.Extent.YMin.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("XMax", Map.Extent.XMax.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("YMax", Map.Extent.YMax.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                foreach (Layer layer in Map.Layers)
                    writeLayer(writer, namespaces, layer, false);
            });
        }

        /// <summary>
        /// The selected layer, written as in a map document (with its fields, renderer and pop-up settings), as the
        /// content of a ContentControl; extraNamespaces gives prefixes for the xml namespaces of the app's layer types.
        /// </summary>
        public string GetSelectedLayerConfiguration(Dictionary<string, string> extraNamespaces)
        {
            if (SelectedLayer == null)
                return null;
            return writeXaml(null, "ContentControl", "http://schemas.microsoft.com/winfx/2006/xaml/presentation", extraNamespaces,
                (writer, namespaces) => writeLayer(writer, namespaces, SelectedLayer, true));
        }

        private static string writeXaml(string prefix, string rootName, string rootNamespace, Dictionary<string, string> extraNamespaces, Action<XmlWriter, Dictionary<string, string>> writeContent)
        {
            var namespaces = new Dictionary<string, string> { { "esri", ClientNamespace } };
            if (extraNamespaces != null)
            {
                foreach (KeyValuePair<string, string> pair in extraNamespaces)
                    namespaces[pair.Key] = pair.Value;
            }
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement(prefix, rootName, rootNamespace);
                foreach (KeyValuePair<string, string> pair in namespaces.Where(n => n.Key != prefix))
                    writer.WriteAttributeString("xmlns", pair.Key, null, pair.Value);
                writeContent(writer, namespaces);
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static void writeLayer(XmlWriter writer, Dictionary<string, string> namespaces, Layer layer, bool anyType)
        {
            ICustomLayer customLayer = layer as ICustomLayer;
            if (customLayer != null)
            {
                customLayer.Serialize(writer, namespaces);
                return;
            }
            Type type = layer.GetType();
            bool clientLayer = type.Assembly == typeof(Map).Assembly;
            if (!clientLayer && !anyType)
                return;
            string xmlNamespace = clientLayer ? ClientNamespace : string.Format("clr-namespace:{0};assembly={1}", type.Namespace, type.Assembly.GetName().Name);
            LayerXamlWriter layerWriter = layer is GraphicsLayer ? new GraphicsLayerXamlWriter(writer, namespaces)
                : layer is HeatMapLayer ? new HeatMapLayerXamlWriter(writer, namespaces) : new LayerXamlWriter(writer, namespaces);
            layerWriter.WriteLayer(layer, type.Name, xmlNamespace);
        }

        /// <summary>
        /// Stores the configuration of the map behaviors that support configuration, under their extension behavior's command.
        /// </summary>
        public void SaveExtensionsConfigData()
        {
            if (ExtensionBehaviors == null || ExtensionsDataManager == null)
                return;
            foreach (ExtensionBehavior extensionBehavior in ExtensionBehaviors)
            {
                ISupportsConfiguration configurable = extensionBehavior.MapBehavior as ISupportsConfiguration;
                if (configurable != null)
                    ExtensionsDataManager.SetExtensionDataForExtension(extensionBehavior.Command, configurable.SaveConfiguration());
            }
        }

        /// <summary>
        /// Puts a layer of the base map in place of the map's base map layers, then raises CustomBaseMapChanged.
        /// </summary>
        public void ChangeBaseMap(BaseMapInfo baseMapInfo)
        {
            Layer baseMap;
            switch (baseMapInfo.BaseMapType)
            {
                case BaseMapType.BingMaps:
                    baseMap = new ESRI.ArcGIS.Client.Bing.TileLayer { LayerStyle = baseMapInfo.Url, Token = ConfigurationStore == null ? null : ConfigurationStore.BingMapsAppId };
                    break;
                case BaseMapType.OpenStreetMap:
                    baseMap = new OpenStreetMapLayer();
                    break;
                default:
                    baseMap = new ArcGISTiledMapServiceLayer { Url = baseMapInfo.Url };
                    break;
            }
            baseMap.ID = baseMapInfo.Name;
            Document.SetIsBaseMap(baseMap, true);
            MapApplication.SetLayerName(baseMap, baseMapInfo.DisplayName);
            List<Layer> oldBaseMaps = Map.Layers.Where(l => (bool)l.GetValue(Document.IsBaseMapProperty)).ToList();
            int index = oldBaseMaps.Count == 0 ? 0 : Map.Layers.IndexOf(oldBaseMaps[0]);
            foreach (Layer layer in oldBaseMaps)
                Map.Layers.Remove(layer);
            Map.Layers.Insert(index, baseMap);
            EventHandler<BaseMapChangedEventArgs> handler = CustomBaseMapChanged;
            if (handler != null)
                handler(this, new BaseMapChangedEventArgs { BaseMapInfo = baseMapInfo });
        }

        /// <summary>
        /// The behavior an extension behavior stands for: the one already made for it, else a new instance of the type
        /// its CommandValueId names ("Type=...;Assembly=...").
        /// </summary>
        public Behavior<Map> getMapBehaviorForExtensionBehavior(ExtensionBehavior extensionBehavior)
        {
            if (extensionBehavior == null)
                return null;
            return extensionBehavior.MapBehavior ?? createMapBehavior(extensionBehavior.CommandValueId);
        }

        public void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChangedEventHandler handler = SelectionChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
