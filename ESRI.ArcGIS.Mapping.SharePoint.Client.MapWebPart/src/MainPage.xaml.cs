/*
 * Runs the map application inside a SharePoint web part. The constructor copies the
 * StartupArgumentParser's values into the View's providers and settings, and it throws when the
 * site or root site URL is missing. Once the View reports its configuration loaded, the tool
 * panels and the layers of connected web parts are added and page script is signalled. Page
 * JavaScript then calls the [ScriptableMember] methods to read state, run ribbon commands through
 * a lazily built RibbonCommandHelper, replace connected layers, and, on OK or Apply, write the map
 * state into hidden input elements. Full-screen and export run from a click on an overlay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Application;
using ESRI.ArcGIS.Client.Application.Controls;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.Toolkit.DataSources;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.DataSources;
using ESRI.ArcGIS.Mapping.GP;
using ESRI.ArcGIS.Mapping.Identify;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using MapWebPartConsumerConnectionLayerInfo = ESRI.ArcGIS.Mapping.SharePoint.Core.MapWebPartConsumerConnectionLayerInfo;
using MapWebPartStartupOptions = ESRI.ArcGIS.Mapping.SharePoint.Core.MapWebPartStartupOptions;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;
using Miroren;
using ExceptionEventArgs = ESRI.ArcGIS.Mapping.Core.ExceptionEventArgs;
using Logger = ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Logger;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    /// <summary>
    /// MainPage for the SilverLight control.
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Raised by View_LayerSelected every time the View's selected layer changes. It fires
        /// before page script and the ribbon helper are told about the new layer.
        /// </summary>
        public event EventHandler SelectedLayerChanged;
        /// <summary>
        /// Starts as the personalized base map URL from the startup arguments.
        /// View_CustomBaseMapChanged updates it, and saveSettingsInHiddenFields writes it back to
        /// its hidden field.
        /// </summary>
        string customBaseMapUrl;
        /// <summary>
        /// Kept for the life of the page. The ribbon helper, the connected-layer code and the
        /// hidden-field saving all read startup values from it long after construction.
        /// </summary>
        StartupArgumentParser parser;

        public MainPage(StartupArgumentParser parser)
        {
            if (parser == null)
            {
                throw new ArgumentNullException("parser");
            }

            InitializeComponent();

            this.parser = parser;
            // Exposes this object's scriptable members to page script. It runs before the URL
            // check below, so the object is registered even when the constructor then throws.
            registerScriptComponent();

            this.customBaseMapUrl = parser.PersonalizedCustomBaseMapUrl;
            this.siteUrl = parser.SiteUrl;
            this.rootSiteUrl = parser.RootSiteUrl;
            this.sharepointserverversion = parser.SharePointServerVersion;
            this.webApplicationUrl = parser.WebApplicationUrl;
            // Both URLs are required, because the configuration store, connections and symbol
            // providers are all built from them. Without them the else branch throws and no View
            // setup happens.
            if (!string.IsNullOrEmpty(this.siteUrl) && !string.IsNullOrEmpty(this.rootSiteUrl))
            {
                View.BaseUrl = Application.Current.Host.Source.ToString();
                View.ProxyUrl = parser.ProxyUrl;
                View.IsEditMode = parser.IsEditMode;
                View.LayoutProvider = new LayoutFileProvider { FileUrl = parser.StartupLayoutFileUrl };
                View.ConfigurationStoreProvider = new SharePointConfigurationStoreProvider(this.rootSiteUrl, this.siteUrl) { Dispatcher = this.Dispatcher, ConfigurationStore = this.parser.ConfigurationStore };
                View.ConfigurationProvider = new SharePointConfigurationProvider { ConfigurationFile = new DataFile { Path = parser.StartupConfigurationFileUrl, IsUrl = true }, PersonalizedConfiguration = parser.PersonalizedMapConfiguration };
                View.ConnectionsProvider = new SharePointConnectionsProvider(this.rootSiteUrl, this.siteUrl) { PersonalizedConnections = parser.PersonalizedConnections, Dispatcher = this.Dispatcher };
                View.ExtensionBehaviors = parser.ExtensionBehaviors;

                if (parser.ExtensionAssemblyFileNames != null)
                {
                    List<string> extensionUrls = new List<string>();
                    foreach (string fileName in parser.ExtensionAssemblyFileNames)
                    {
                        // The URL is built without escaping. For example, root "R" and file
                        // "Tools.dll" give "R/ArcGIS Mapping Extensions/Tools.dll", with the
                        // spaces left as they are.
                        extensionUrls.Add(string.Format("{0}/{1}/{2}", this.rootSiteUrl, "ArcGIS Mapping Extensions", fileName));
                    }
                    View.ExtensionUrls = extensionUrls;
                }

                View.ExtensionsDataManager = new ExtensionsDataManager() { ExtensionsConfigData = this.parser.CustomExtensionsConfig };
                // Extension notifications and reports of failed extension initialization are wired
                // up only in edit mode.
                if (View.IsEditMode)
                {
                    NotificationPanel.Instance.Initialize();
                    if (!NotificationPanel.Instance.OptedOutOfNotification)
                    {
                        // The variable is declared null first so that the lambda can refer to
                        // itself and unsubscribe on the first update after the user opts out.
                        EventHandler notificationListener = null;
                        notificationListener = (o, e) =>
                            {
                                if (NotificationPanel.Instance.OptedOutOfNotification)
                                {
                                    NotificationPanel.Instance.NotificationsUpdated -= notificationListener;
                                    return;
                                }

                                // Each update, while the user has not opted out, queues a showing
                                // of the notification panel window through the dispatcher.
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        MapApplication.Current.ShowWindow(Strings.ExtensionNotifications, NotificationPanel.Instance, false);
                                    });
                            };

                        NotificationPanel.Instance.NotificationsUpdated += notificationListener;
                    }

                    EventHandler<ExceptionEventArgs> extensionInitFailedListener = null;
                    // Each reported extension initialization failure becomes an error notification
                    // that carries the exception message and the full exception text.
                    extensionInitFailedListener = (o, e) =>
                    {
                        NotificationPanel.Instance.AddNotification(Strings.ErrorToolInitializationFailed, e.Exception.Message, e.Exception.ToString(), MessageType.Error);
                    };

                    RibbonCommandHelper.ExtensionInitializationFailed += extensionInitFailedListener;
                }

                View.SymbolConfigProvider = new SharePointSymbolConfigProvider(this.rootSiteUrl, this.siteUrl, this.webApplicationUrl, this.sharepointserverversion, this.Dispatcher);
                View.DataSourceProvider = new SharePointDataSourceProvider();
                // When there is no site theme URL, DummyThemeProvider reports completion at once
                // without loading anything, so the View's theme request still finishes.
                if (!string.IsNullOrEmpty(parser.SiteThemeUrl))
                {
                    View.ThemeProvider = new ThemeProvider { ThemeFileUrl = parser.SiteThemeUrl };
                }
                else
                {
                    View.ThemeProvider = new DummyThemeProvider();
                }

                // When no startup options are given, the View keeps its own values for these three
                // settings.
                if (parser.MapWebPartStartupOptions != null)
                {
                    View.AutoScrollRowOnMouseOver = parser.MapWebPartStartupOptions.AutoScrollToRow;
                    View.FilterFeaturesOnMapExtentChanged = parser.MapWebPartStartupOptions.FilterByMapExtent;
                    View.ApplicationColorSet = parser.MapWebPartStartupOptions.ApplicationColorSet;
                }

                // Sets this page's DataContext to panel visibility values worked out from the
                // allowed ribbon commands. It depends only on the parser.
                this.setViewSidePanelVisibility();

                View.ArcGISOnlineConnetion = parser.ArcGISOnlineConnetion;
                View.PrintPreviewDocumentLibraryUrl = this.parser.PrintPreviewDocumentLibraryUrl;
                // Whenever the ArcGIS Online user signs in or out, the ribbon's sign-in button is
                // updated through page script with the current state and both labels.
                Miroren.Five20Environment.ArcGISOnline.User.SignedInOut += (o, e) =>
                {
                    RibbonCommandHelper.InvokeJavascriptMethod("_updateRibbonSignInButton_JS",(object)null, Miroren.Five20Environment.ArcGISOnline.User.IsSignedIn, ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources.Strings.SignIn, ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources.Strings.SignOut);
                };
            }
            else
            {
                throw new Exception(Strings.ExceptionOnlyUseWithSharepointSite);
            }
        }

        #region Event Handlers

        private void View_GotFocus(object sender, RoutedEventArgs e)
        {
            RibbonCommandHelper.InvokeJavascriptMethod("_signalFocusReceived", null);
        }

        private void View_ConfigurationLoaded(object sender, EventArgs e)
        {
            loadToolsConfiguration();
            addConnectedLayers();

            RibbonCommandHelper.InvokeJavascriptMethod("_signalLoadComplete", RibbonCommandHelper.GetExecutableCommandsJson());

            Five20Environment.ConfigurationUrls.GeometryServer = View.GeometryServiceUrl;
        }

        // Adds the layers of the web parts connected to this one (handed in at startup); RefreshLayers later replaces them in place.
        private void addConnectedLayers()
        {
            // A missing or empty value means no web parts are connected, so nothing is added.
            if (string.IsNullOrEmpty(parser.MapWebPartConnectedLayers))
            {
                return;
            }

            // The JSON holds a list of layer infos. If it deserializes to null, the method returns
            // without adding layers.
            var infoLayers = JsonSerializer.Deserialize<List<MapWebPartConsumerConnectionLayerInfo>>(parser.MapWebPartConnectedLayers, new Type[] { typeof(DBNull) });
            if (infoLayers == null)
            {
                return;
            }

            foreach (var layerInfo in infoLayers)
            {
                // Each info becomes a new point layer. The layers are appended after the
                // configured ones, in the order they appear in the JSON.
                View.Map.Layers.Add(convertConnectedLayerInfoToMapLayer(parser.RootSiteUrl, layerInfo));
            }
        }

        private void loadToolsConfiguration()
        {
            // Personalized tools XML takes priority. The startup tools file is downloaded only
            // when no personalization exists.
            if (!string.IsNullOrEmpty(parser.PersonalizedToolsConfiguration))
            {
                View.loadToolPanels(parser.PersonalizedToolsConfiguration);
                return;
            }

            if (!string.IsNullOrEmpty(parser.StartupToolsConfigurationFileUrl))
            {
                Uri toolsConfigFileUrl = null;
                // An unparsable URL is skipped without any message, and the tool panels are left
                // unloaded.
                if (Uri.TryCreate(parser.StartupToolsConfigurationFileUrl, UriKind.RelativeOrAbsolute, out toolsConfigFileUrl))
                {
                    WebClient webClient = WebClientFactory.CreateWebClient();
                    // Download errors are logged and cancellations are ignored. In both cases
                    // loadToolPanels is not called.
                    webClient.DownloadStringCompleted += (s, args) =>
                    {
                        if (args.Error != null)
                        {
                            Logger.Instance.LogError(args.Error);
                            return;
                        }

                        if (args.Cancelled)
                        {
                            return;
                        }

                        this.View.loadToolPanels(args.Result);
                    };

                    webClient.DownloadStringAsync(toolsConfigFileUrl);
                }
            }
        }

        private List<RibbonControl> readConfiguredControls()
        {
            // The method never returns null here. A missing field id, a missing element or an
            // empty value each give an empty list.
            if (string.IsNullOrEmpty(this.parser.RibbonConfigurationHiddenFieldClientId))
            {
                return new List<RibbonControl>();
            }

            string serializedCommands = null;
            // The serialized controls are read from the page's hidden input element, not from the
            // parser.
            HtmlElement configHiddenField = HtmlPage.Document.GetElementById(parser.RibbonConfigurationHiddenFieldClientId);
            if (configHiddenField != null)
            {
                serializedCommands = configHiddenField.GetAttribute("value");
            }

            if (string.IsNullOrEmpty(serializedCommands))
            {
                return new List<RibbonControl>();
            }

            return JsonSerializer.Deserialize<List<RibbonControl>>(serializedCommands);
        }

        private void setViewSidePanelVisibility()
        {
            // Every panel is visible by default. The checks below can hide panels only outside
            // edit mode.
            bool isBrowsePanelVisible = true;
            bool isSearchPanelVisible = true;
            bool isContentsPanelVisible = true;
            bool isAttributeTableVisible = true;
            bool isEditPanelVisible = true;

            if (!this.parser.IsEditMode)
            {
                List<string> allowedCommands = this.parser.AllowedCommandsInRibbon;
                // Each check looks for an exact entry of the form "<WebPartComponenentId>_<ribbon
                // id>". For example, id "WP1" needs "WP1_ESRI...AddContentFlyout". That one
                // command governs both the Browse and Search panels. A null command list hides all
                // five panels.
                if (allowedCommands == null || allowedCommands.FirstOrDefault(r => r == String.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.Controls.AddContentFlyout", this.parser.WebPartComponenentId)) == null)
                {
                    isBrowsePanelVisible = false;
                    isSearchPanelVisible = false;
                }

                if (allowedCommands == null || allowedCommands.FirstOrDefault(r => r == String.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.MapContents", this.parser.WebPartComponenentId)) == null)
                {
                    isContentsPanelVisible = false;
                }

                if (allowedCommands == null || allowedCommands.FirstOrDefault(r => r == String.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.ShowAttributesDisplay", this.parser.WebPartComponenentId)) == null)
                {
                    isAttributeTableVisible = false;
                }

                if (allowedCommands == null || allowedCommands.FirstOrDefault(r => r == String.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.Editing", this.parser.WebPartComponenentId)) == null)
                {
                    isEditPanelVisible = false;
                }
            }

            // The flags end up as Visible or Collapsed values on a new SharePointApplication,
            // which replaces the DataContext.
            this.DataContext = new SharePointApplication()
            {
                BrowseTabVisiblity = isBrowsePanelVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
                SearchTabVisiblity = isSearchPanelVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
                ContentsTabVisiblity = isContentsPanelVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
                AttributeTableVisibilty = isAttributeTableVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed,
                EditTabVisibility = isEditPanelVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed
            };
        }

        private MapWebPartConnectionLayer convertConnectedLayerInfoToMapLayer(string rootSiteUrl, MapWebPartConsumerConnectionLayerInfo layerInfo)
        {
            // The map spatial reference is taken at the moment of conversion. When the info
            // carries no layer spatial reference, the GCS constant is used.
            var layer = new MapWebPartConnectionLayer { ID = layerInfo.ID, Data = layerInfo.Data, Fields = layerInfo.Fields, XColumnName = layerInfo.XColumnName, YColumnName = layerInfo.YColumnName, ShapeColumnName = layerInfo.ShapeColumnName, MapSpatialReference = View.Map.SpatialReference, LayerSpatialReference = layerInfo.LayerSpatialReference ?? ESRI.ArcGIS.Mapping.SharePoint.Core.SPConstants.GCSSpatialReference };
            // Every connected layer gets Point geometry. Its display name is set through the
            // attached LayerNameProperty.
            layer.SetGeometryType(ESRI.ArcGIS.Mapping.Core.GeometryType.Point);
            layer.SetValue(MapApplication.LayerNameProperty, layerInfo.LayerDisplayName);

            return layer;
        }

        [ScriptableMember]
        public string _getSelectedLayerProperties()
        {
            // Page script receives null when there is no View or no selected layer.
            if (View == null || View.SelectedLayer == null)
            {
                return null;
            }

            // Maps the "esriSharePoint" prefix to the SharePoint client core namespace and
            // assembly, so the serialized layer configuration can refer to types from that
            // assembly.
            Dictionary<string, string> extraAssemblyNames = new Dictionary<string, string>()
            {
                { "esriSharePoint", "clr-namespace:ESRI.ArcGIS.Mapping.SharePoint.Client.Core;assembly=ESRI.ArcGIS.Mapping.SharePoint.Client.Core" }
            };


            return View.GetSelectedLayerConfiguration(extraAssemblyNames);
        }

        [ScriptableMember]
        public string _getIsLayerEditable()
        {
            if (View == null || View.SelectedLayer == null)
            {
                return null;
            }

            // Returns "True" or "False" from bool.ToString.
            return View.SelectedLayer.GetIsEditable().ToString();
        }

        [ScriptableMember]
        public string _getApplicationMapTipConfiguration()
        {
            if (View == null || View.Map == null)
            {
                return null;
            }

            return null;
        }

        [ScriptableMember]
        public string _getThemeColors()
        {
            // Falls back to a default ThemeColorSet, so script always receives a JSON color list
            // and never null.
            ThemeColorSet themeSet = (View != null) ? View.ThemeColorSet : null;
            if (themeSet == null)
            {
                themeSet = new ThemeColorSet();
            }

            return JsonSerializer.Serialize<Collection<Color>>(RibbonCommandHelper.ConvertThemeSetToCollectionOfColors(themeSet));
        }

        [ScriptableMember]
        public string _getApplicationColors()
        {
            ApplicationColorSet applicationColorSet = null;
            if (parser.MapWebPartStartupOptions != null)
            {
                applicationColorSet = parser.MapWebPartStartupOptions.ApplicationColorSet;
            }

            if (applicationColorSet == null)
            {
                // The default set used when no startup options exist has SyncDesignHostBrushes
                // turned on.
                applicationColorSet = new ApplicationColorSet() { SyncDesignHostBrushes = true };
            }

            return JsonSerializer.Serialize(applicationColorSet);
        }

        [ScriptableMember]
        public string _getConfigurationStore()
        {
            if (View == null || View.ConfigurationStore == null)
            {
                return null;
            }

            return JsonSerializer.Serialize(View.ConfigurationStore);
        }

        [ScriptableMember]
        public string _getProxyUrl()
        {
            return View == null ? null : View.ProxyUrl;
        }

        [ScriptableMember]
        public object handleCommand(string commandId, object properties, int sequenceNumber)
        {
            // Full-screen and export are handled here because they first show the click overlay.
            // Every other command goes to the ribbon helper along with its sequenceNumber.
            if (commandId == "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToggleFullScreen")
            {
                this.handleFullScreenToggle();
                return null;
            }

            if (commandId == "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ExportSelection")
            {
                this.handleExportSelection();
                return null;
            }

            try
            {
                // Exceptions from the helper are logged and shown in a dialog with the stack
                // trace, and null is returned.
                return RibbonCommandHelper.handleCommand(commandId, properties, sequenceNumber, this.parser);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex);
                MessageBoxDialog.Show(Strings.ErrorUnexpectedError + " " + ex.Message + System.Environment.NewLine + ex.StackTrace, null, true);
            }            

            return null;
        }

        private void handleExportSelection()
        {
            // The export runs only when the overlay is clicked. The overlay is then removed, so a
            // later export request can show it again.
            this.showOverlay(Strings.ClickToExportSelection, (o, e) =>
            {
                ExportSelectionCommand command = new ExportSelectionCommand();
                command.Execute(null);
                LayoutRoot.Children.Remove(this.overlay);
                this.overlay = null;
            });
        }

        private void showOverlay(string overlayText, EventHandler onClicked)
        {
            // Only one overlay exists at a time. While one is showing, a new request is ignored
            // along with its onClicked. For example, asking for full-screen and then export before
            // clicking leaves the full-screen overlay and handler in place.
            if (this.overlay == null)
            {
                this.overlay = new Grid() { Background = new SolidColorBrush(System.Windows.Media.Colors.Gray), Opacity = 0.6 };

                StackPanel sizedStackPanel = new StackPanel() { VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                HyperlinkButton overlayTextButton = new HyperlinkButton() { Content = new TextBlock() { Text = overlayText, FontSize = 36, TextWrapping = TextWrapping.Wrap, Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue), FontWeight = System.Windows.FontWeights.ExtraBold }, VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                sizedStackPanel.Children.Add(overlayTextButton);

                HyperlinkButton cancelButton = new HyperlinkButton() { Content = new TextBlock() { Text = Strings.Cancel, FontSize = 20, TextWrapping = TextWrapping.Wrap, Foreground = new SolidColorBrush(Colors.Black), FontWeight = FontWeights.ExtraBold }, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                // Cancel removes the overlay and clears the field without calling onClicked.
                cancelButton.Click += (o, e) =>
                {
                    LayoutRoot.Children.Remove(this.overlay);
                    this.overlay = null;
                };

                sizedStackPanel.Children.Add(cancelButton);
                this.overlay.Children.Add(sizedStackPanel);
                // Both a click anywhere on the grey overlay and a click on the large text button
                // call onClicked.
                this.overlay.MouseLeftButtonUp += (o, e) =>
                {
                    if (onClicked != null)
                    {
                        onClicked(o, e);
                    }
                };

                overlayTextButton.Click += (o, e) =>
                {
                    if (onClicked != null)
                    {
                        onClicked(o, e);
                    }
                };
                LayoutRoot.Children.Add(this.overlay);
            }
        }

        private void handleFullScreenToggle()
        {
            this.showOverlay(Strings.ClickToGoFullScreen, (o, e) =>
                {
                    LayoutRoot.Children.Remove(this.overlay);
                    this.overlay = null;
                    // This is a toggle, so the same command leaves full-screen if it is already
                    // active. Silverlight allows IsFullScreen to change only in response to user
                    // input, which is why it is set inside this click handler.
                    Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
                });
        }

        [ScriptableMember]
        public void RefreshLayers(string serializedArgs)
        {
            // Only existing MapWebPartConnectionLayer layers whose ID matches an info are
            // replaced. Unknown IDs, infos without an ID and other layer types are skipped, and no
            // layer is added.
            if (string.IsNullOrEmpty(serializedArgs))
            {
                return;
            }

            var infoLayers = JsonSerializer.Deserialize<List<MapWebPartConsumerConnectionLayerInfo>>(serializedArgs, new Type[] { typeof(DBNull) });
            if (infoLayers == null)
            {
                return;
            }

            foreach (var layerInfo in infoLayers)
            {
                if (!string.IsNullOrEmpty(layerInfo.ID))
                {
                    var mapLayer = View.Map.Layers[layerInfo.ID] as MapWebPartConnectionLayer;
                    if (mapLayer != null)
                    {
                        //and do an in-place modification
                        int layerIndex = View.Map.Layers.IndexOf(mapLayer);
                        // Removing and inserting at the same index keeps the layer's place in the
                        // collection. For example, a layer at index 3 is replaced at index 3.
                        View.Map.Layers.RemoveAt(layerIndex);
                        View.Map.Layers.Insert(layerIndex, convertConnectedLayerInfoToMapLayer(parser.RootSiteUrl, layerInfo));
                    }
                }
            }
        }

        [ScriptableMember]
        public void onOkClicked()
        {
            // OK and Apply save in exactly the same way.
            this.saveSettingsInHiddenFields();
        }

        [ScriptableMember]
        public void onApplyClicked()
        {
            this.saveSettingsInHiddenFields();
        }

        [ScriptableMember]
        public void receiveFocus()
        {
        }

        [ScriptableMember]
        public void yieldFocus()
        {
        }

        [ScriptableMember]
        public void updateRibbonSignInButton_Silverlight()
        {
            RibbonCommandHelper.InvokeJavascriptMethod("_updateRibbonSignInButton_JS", null, Miroren.Five20Environment.ArcGISOnline.User.IsSignedIn, Strings.SignIn, Strings.SignOut);
        }

        private void saveSettingsInHiddenFields()
        {
            // Each write is skipped when its field id is empty or no element has that id. The
            // connections cast relies on the SharePointConnectionsProvider set in the constructor.
            this.setValueInHiddentInputElement(this.parser.MapConfigurationHiddenFieldClientId, this.View.GetMapConfiguration(true));
            this.setValueInHiddentInputElement(this.parser.ConnectionsHiddenFieldClientId, (this.View.ConnectionsProvider as SharePointConnectionsProvider).SerializeConnections());
            this.setValueInHiddentInputElement(this.parser.CustomBaseMapUrlHiddenFieldClientId, this.customBaseMapUrl);
            this.setValueInHiddentInputElement(this.parser.MapWebPartStartupOptionsControlClientId, this.serializeMapWebPartOptions());
            this.setValueInHiddentInputElement(this.parser.CustomExtensionsConfigControlClientId, this.serializeCustomExtensionsData());
            this.setValueInHiddentInputElement(this.parser.ProxyUrlHiddenFieldClientId, this.View.ProxyUrl);
            this.setValueInHiddentInputElement(this.parser.ToolsConfigurationHiddenFieldClientId, ToolPanels.Current.GetToolPanelsXml());
            // Reading RibbonCommandHelper here builds the helper if nothing has used it yet.
            this.setValueInHiddentInputElement(this.parser.PrintConfigurationHiddenFieldClientId, this.RibbonCommandHelper.GetDefaultPrintCommandConfigData(this.parser));
        }

        private string serializeCustomExtensionsData()
        {
            // Getting the data has side effects: the ribbon helper and the View both save their
            // extension data into the shared manager before it is read.
            ExtensionsConfigData extensionsConfigData = this.getExtensionsConfigData();
     
            if (extensionsConfigData != null)
            {
                return JsonSerializer.Serialize(extensionsConfigData);
            }

            return null;
        }

        private ExtensionsConfigData getExtensionsConfigData()
        {
            ExtensionsDataManager extensionsDataManager = View.ExtensionsDataManager;
            if (extensionsDataManager == null)
            {
                return null;
            }

            // The helper saves first and the View second. Only then is ExtensionsConfigData read
            // from the manager they share.
            this.RibbonCommandHelper.SaveExtensionsConfigData();

            if (View != null)
            {
                View.SaveExtensionsConfigData();
            }

            return extensionsDataManager.ExtensionsConfigData;
        }

        private string serializeMapWebPartOptions()
        {
            // The two View flags are read at save time. The color set is copied unchanged from the
            // startup options, or left unset when there were none.
            MapWebPartStartupOptions mapWebPartOptions = new MapWebPartStartupOptions
            {
                AutoScrollToRow = this.View.AutoScrollRowOnMouseOver,
                FilterByMapExtent = this.View.FilterFeaturesOnMapExtentChanged,
            };

            if (this.parser.MapWebPartStartupOptions != null)
            {
                mapWebPartOptions.ApplicationColorSet = this.parser.MapWebPartStartupOptions.ApplicationColorSet;
            }

            return JsonSerializer.Serialize(mapWebPartOptions);
        }

        private void setValueInHiddentInputElement(string clientId, string value)
        {
            // An empty client id means that setting has no hidden field, so the method does
            // nothing.
            if (string.IsNullOrEmpty(clientId))
            {
                return;
            }

            HtmlElement element = HtmlPage.Document.GetElementById(clientId);
            if (element != null)
            {
                element.SetAttribute("value", value);
            }
        }

        #endregion

        #region private Helpers

        /// <summary>
        /// The ribbon command handler.
        /// </summary>
        private RibbonCommandHelper ribbonCommandHandler;
        private string siteUrl;    //SharePoint site that initiated the request to use Silverlight control
        private string webApplicationUrl;  //SharePoint web app that initiated the request to use Silverlight control (which can different from site)
        private string rootSiteUrl;    //SharePoint root site that the Silverlight control is part of
        private string sharepointserverversion;
        private Grid overlay;

        /// <summary>
        /// Built on first access and cached. The first build reads the ribbon hidden field from the
        /// page and dereferences View.ExtensionsDataManager, so the View must be set up by then.
        /// </summary>
        private RibbonCommandHelper RibbonCommandHelper
        {
            get
            {
                if (ribbonCommandHandler == null)
                {
                    ribbonCommandHandler = new RibbonCommandHelper(
                        this.View,
                        parser != null ? parser.WebPartComponenentId : null,
                        View.ExtensionsDataManager,
                        parser.ExtensionCommands,
                        parser.ContainerCommands,
                        parser.IsEditMode,
                        parser.ExtensionBehaviorsHiddenFieldClientId,
                        parser.MapWebPartStartupOptions,
                        parser.RibbonConfiguration,
                        parser.RibbonConfigurationHiddenFieldClientId,
                        parser.RibbonXmlHiddenFieldClientId,
                        parser.ExtensionBehaviors,
                        this.readConfiguredControls(),
                        parser.WebApplicationUrl,
                        parser.RootSiteUrl,
                        parser.SiteUrl,
                        parser.SharePointServerVersion
                    );
                }

                return ribbonCommandHandler;
            }
        }

        // Registers html dom's object element.
        private void registerScriptComponent()
        {
            // Out of the browser there is no HTML page to register with.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                return;
            }

            // With an empty plugin id nothing is registered, and page script cannot call the
            // scriptable members.
            if (!String.IsNullOrEmpty(HtmlPage.Plugin.Id))
            {
                HtmlPage.RegisterScriptableObject(HtmlPage.Plugin.Id, this);
            }
        }

        private void View_CustomBaseMapChanged(object sender, BaseMapChangedEventArgs args)
        {
            // A null BaseMapInfo keeps the last known URL.
            if (args.BaseMapInfo == null)
            {
                return;
            }

            this.customBaseMapUrl = args.BaseMapInfo.Url;
        }

        private void View_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every tool panel refreshes before the ribbon helper is told about the selection.
            foreach (ToolPanel toolPanel in ToolPanels.Current)
            {
                toolPanel.Refresh();
            }

            this.RibbonCommandHelper.OnSelectionChanged(e);
        }

        private void updateDropDownMenuSilverlightControl()
        {
            // Searches the page's object elements for the drop-down menu plugin and stops at the
            // first one found. The || chain stops at the first control key present on the plugin
            // content, so at most one Refresh is invoked.
            HtmlDocument doc = HtmlPage.Document;
            var objTags = doc.GetElementsByTagName("object");
            if (objTags != null)
            {
                foreach (ScriptObject obj in objTags)
                {
                    HtmlElement objElement = obj as HtmlElement;
                    if (objElement != null && "ESRI.ArcGIS.Mapping.SharePoint.DropDownMenuSiverlightControl".Equals(objElement.Id))
                    {
                        ScriptObject plugin = objElement.GetProperty("content") as ScriptObject;
                        if (plugin != null)
                        {
                            if (this.refreshControlInPlugin(plugin, "SymbolSelector")
                                || this.refreshControlInPlugin(plugin, "ColorPalette")
                                || this.refreshControlInPlugin(plugin, "PopupFieldsConfig")
                                || this.refreshControlInPlugin(plugin, "AttributeDisplayFieldsConfig")
                                || this.refreshControlInPlugin(plugin, "Slider")
                                || this.refreshControlInPlugin(plugin, "HeatMapIntensitySlider")
                                || this.refreshControlInPlugin(plugin, "ColorRamp"))
                            {
                                break;
                            }

                            break;
                        }
                    }
                }
            }
        }

        private bool refreshControlInPlugin(ScriptObject pluginContent, string scriptableTypeKey)
        {
            if (pluginContent == null)
            {
                return false;
            }

            // Returns true only when the key resolves to a script object and its Refresh method
            // has been invoked.
            ScriptObject scriptableType = pluginContent.GetProperty(scriptableTypeKey) as ScriptObject;
            if (scriptableType != null)
            {
                scriptableType.Invoke("Refresh");
                return true;
            }

            return false;
        }

        private void View_LayerSelected(object sender, EventArgs e)
        {
            // These defaults are empty renderer strings, null fields and Seconds. They are what
            // script receives when nothing is selected or the layer is not a GraphicsLayer.
            GraphicsLayer gl = this.View.SelectedLayer as GraphicsLayer;
            string rendererType = "";
            string rendererAttrDisplayName = "";
            string fields = null;
            PollIntervalType pollIntervalType = PollIntervalType.Seconds;
            if (this.View.SelectedLayer != null)
            {
                Collection<FieldInfo> fieldInfos = null;
                if (gl != null)
                {
                    fieldInfos = gl.GetFields();
                    if (fieldInfos != null)
                    {
                        fields = JsonSerializer.Serialize(fieldInfos);
                    }

                    // When the layer has no renderer attribute display name, the renderer's Field
                    // is used instead. For example, a ClassBreaksRenderer on "POP" gives "POP".
                    rendererAttrDisplayName = gl.GetRendererAttributeDisplayName();

                    ClassBreaksRenderer renderer = gl.Renderer as ClassBreaksRenderer;
                    if (renderer != null)
                    {
                        rendererType = "ClassBreaksRenderer";
                        if (string.IsNullOrEmpty(rendererAttrDisplayName))
                        {
                            rendererAttrDisplayName = renderer.Field;
                        }
                    }
                    else
                    {
                        UniqueValueRenderer uniqueValueRenderer = gl.Renderer as UniqueValueRenderer;
                        if (uniqueValueRenderer != null)
                        {
                            rendererType = "UniqueValueRenderer";
                            if (string.IsNullOrEmpty(rendererAttrDisplayName))
                            {
                                rendererAttrDisplayName = uniqueValueRenderer.Field;
                            }
                        }
                        else
                        {
                            rendererType = "SimpleRenderer";
                        }
                    }
                }

                if (GenericCommand.IsAutoUpdateLayer(this.View.SelectedLayer))
                {
                    // The interval is in milliseconds, with the cut at 60000. For example, 90000
                    // gives Minutes and 30000 gives Seconds. The same choice is also sent directly
                    // to script through the Instance helper.
                    pollIntervalType = this.View.SelectedLayer.GetAutoUpdateInterval() >= 60 * 1000 ? PollIntervalType.Minutes : PollIntervalType.Seconds;
                    if (RibbonCommandHelper.Instance != null)
                    {
                        double autoRefreshValue = this.View.SelectedLayer.GetAutoUpdateInterval();
                        if (autoRefreshValue >= 60 * 1000)
                        {
                            RibbonCommandHelper.Instance.InvokeJavascriptMethod("_setLayerPollIntervalTypeExt", new object[] { PollIntervalType.Minutes.ToString() });
                        }
                        else
                        {
                            RibbonCommandHelper.Instance.InvokeJavascriptMethod("_setLayerPollIntervalTypeExt", new object[] { PollIntervalType.Seconds.ToString() });
                        }
                    }
                }
            }

            // The handler is copied to a local before the null check, so an unsubscribe in between
            // cannot make the call fail.
            EventHandler handler = this.SelectedLayerChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            // Script receives the renderer, fields, poll unit and executable commands. Then the
            // helper's layer state and the drop-down menu plugin are refreshed, in that order.
            RibbonCommandHelper.InvokeJavascriptMethod("_onLayerSelected", new object[] { rendererType, rendererAttrDisplayName, fields, pollIntervalType.ToString(), RibbonCommandHelper.GetExecutableCommandsJson() });
            this.RibbonCommandHelper.OnLayerChanged(this.View.SelectedLayer);
            this.updateDropDownMenuSilverlightControl();
        }
        #endregion

        #region MapCenter event handler

        private void MapCenter_MapSelectedForOpening(object sender, MapCenter.MapEventArgs e)
        {
            // The wait cursor covers only the synchronous calls. The map is opened first and then
            // the map center is toggled.
            this.Cursor = Cursors.Wait;
            MapCenter.OpenMap(e);
            ToggleBackstageCommand.ToggleMapCenter(this.MapCenter);
            this.Cursor = Cursors.Arrow;
        }

        private class DummyThemeProvider : ThemeProvider
        {
            public override void GetApplicationTheme(object userState, EventHandler onCompleted, EventHandler<ExceptionEventArgs> onFailed)
            {
                // Calls onCompleted synchronously when it is given. onFailed is never called.
                if (onCompleted != null)
                {
                    onCompleted(this, EventArgs.Empty);
                }
            }
        }

        #endregion
    }
}
