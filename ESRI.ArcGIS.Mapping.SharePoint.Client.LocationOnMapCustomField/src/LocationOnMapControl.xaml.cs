/*
 * Shows and edits the location stored in a SharePoint list item's location column on a map inside
 * a Silverlight page, and writes every change back to the page. The constructor copies the startup
 * arguments and starts an asynchronous chain: configuration store, then the map configuration
 * file, then the map and its graphics layers. The layers are built from the address candidates in
 * the column value, or from coordinate fields, or from a shape field. Ribbon commands arrive
 * through handleCommand and switch OperationMode between Normal, SelectingCandidates and
 * FixingLocation. The locator, the reverse geocoder and the geometry service then update
 * ColumnValue, the hidden input holding its JSON, the form fields and ListItem together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Bing;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.Toolkit;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Core.Symbols;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using SharePointListItem = ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointListItem;
using ExceptionEventArgs = ESRI.ArcGIS.Mapping.Core.ExceptionEventArgs;
using ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.Resources;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.BusinessData.MetadataModel.Collections;
using Microsoft.BusinessData.Runtime;
using Microsoft.SharePoint.Client;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public partial class LocationOnMapControl : UserControl
    {
        /// <summary>
        /// Occurs when column value changes.
        /// </summary>
        internal event EventHandler ColumnValueChanged;

        /// <summary>
        /// Occurs when the control finishes initialization.
        /// </summary>
        internal event EventHandler ControlInitializeComplete;

        /// <summary>
        /// Occurs when the MapLayersInitialized event fires.
        /// </summary>
        internal event EventHandler MapLayersInitialized;

        #region Properties
        /// <summary>
        /// The Map.
        /// </summary>
        public Map Map;

        /// <summary>
        /// Argument parser to hold start up parameters.
        /// </summary>
        private StartupArgumentParser Parser;

        /// <summary>
        /// These four values are copied from the parser in the constructor. SiteUrl opens the
        /// ClientContext, and all four are passed to the symbol configuration provider.
        /// WebApplicationUrl and Sharepointserverversion also build the fallback marker image URL,
        /// which gets an extra "15/" segment only when the version string is exactly "2013".
        /// </summary>
        private string SiteUrl { get; set; }
        private string RootSiteUrl { get; set; }
        private string WebApplicationUrl { get; set; }
        private string Sharepointserverversion { get; set; }
        /// <summary>
        /// These four values identify an external entity item. When EntityNameSpace and EntityName
        /// are both non-empty, the constructor loads the entity and one of its system instances.
        /// updateAddressFieldsFromDictionary then uses EncodedEntityInstanceId and
        /// ReadItemMethodName to find the item and write reverse-geocoded address values into it.
        /// </summary>
        private string EntityName { get; set; }
        private string EntityNameSpace { get; set; }
        private string EncodedEntityInstanceId { get; set; }
        private string ReadItemMethodName { get; set; }
        /// <summary>
        /// Every selected-candidate layer gets this ID, including each replacement built later.
        /// btnFixLocation_Checked finds the layer in Map.Layers by this ID, so a replacement layer
        /// must keep the same value.
        /// </summary>
        private const string SelectedCandidateGraphicsLayerId = "SelectedCandidateGraphicsLayer";
        /// <summary>
        /// Both fields are filled by the asynchronous query chain in the constructor. The field lsi
        /// is assigned only after the last query succeeds. Until then,
        /// updateAddressFieldsFromDictionary skips the external update.
        /// </summary>
        private Microsoft.BusinessData.MetadataModel.Entity entity;
        private Microsoft.BusinessData.MetadataModel.LobSystemInstance lsi;
        /// <summary>
        /// One context is shared by the constructor's query chain and by
        /// updateAddressFieldsFromDictionary. It stays null when no entity name and namespace were
        /// supplied, and that also disables the external update.
        /// </summary>
        private ClientContext context;
        /// <summary>
        /// Exists only while Fix Location is checked. btnFixLocation_Checked creates it and
        /// btnFixLocation_UnChecked stops, unhooks and clears it. The editor is used only for
        /// graphics that are not points; points are dragged through graphicBeingMoved instead.
        /// </summary>
        internal EditGeometry Editor;
        // The Fix Location handlers, kept so that unchecking the button removes them again.
        private MouseEventHandler fixLocationMouseMove;
        private EventHandler<ESRI.ArcGIS.Client.Map.MouseEventArgs> fixLocationMouseClick;
        private MouseButtonEventHandler fixLocationMouseLeftButtonUp;
        /// <summary>
        /// Remembers which layer received the mouse-down handler. SelectedCandidateGraphicsLayer
        /// can be replaced while fixing, so the unchecked handler unhooks this stored reference
        /// rather than the current property.
        /// </summary>
        private GraphicsLayer fixLocationGraphicsLayer;
        private GraphicsLayer.MouseButtonEventHandler fixLocationGraphicMouseLeftButtonDown;
        /// <summary>
        /// Set when the mouse goes down on a point graphic in the selected layer. While it is
        /// non-null, map mouse moves reposition it, and the left-button-up handler commits the move
        /// and clears it.
        /// </summary>
        internal Graphic graphicBeingMoved;
        /// <summary>
        /// Holds the comma-joined address that readAddressInputFromFormFields builds when
        /// UpdateLocation starts a geocode. updateLocationColumValueAndRecreateLayers copies it
        /// into ColumnValue once the results arrive.
        /// </summary>
        private string lastGeocodedAddress;
        /// <summary>
        /// True only while unCheckFixLocationButton invokes the page script to untoggle the ribbon
        /// button. A FixLocation command that reaches handleCommand during that call is ignored, so
        /// the mode is not toggled a second time.
        /// </summary>
        private bool isAutomatedClick;
        /// <summary>
        /// Non-null while the full-screen prompt overlay is on screen. handleCommand builds a new
        /// overlay only when this is null, and the overlay's click handler sets it back to null.
        /// </summary>
        private Grid overlay;
        /// <summary>
        /// When true, btnSelectLocation_UnChecked applies the grid selection without asking.
        /// updateLocationMapColumnValueForCandidate then skips the re-match prompt and just
        /// unchecks Fix Location.
        /// </summary>
        internal bool IsRunningInsideTestHarness;


        /// <summary>
        /// Replaced from the parser only when the parser supplies a value, and it also becomes the
        /// DataContext. NotifyColumnValueChanged serializes the whole object to JSON into the
        /// hidden field.
        /// </summary>
        internal LocationOnMapColumnValue ColumnValue { get; set; }
        /// <summary>
        /// Client ID of the HTML input that receives the JSON of ColumnValue. When it is empty, or
        /// no element has this ID, nothing is written and no error occurs.
        /// </summary>
        private string HiddenFieldClientId { get; set; }
        /// <summary>
        /// Client ID of the HTML input that receives "true" when the user agrees, in
        /// SelectionUnchecked, to close the associated task.
        /// </summary>
        private string CloseAssociatedTaskHiddenFieldClientId { get; set; }
        private bool IsEditMode { get; set; }
        /// <summary>
        /// Built hidden, and only in edit mode or after a geocode returns results.
        /// addGraphicsToGraphicsLayer compares a layer against this reference to decide whether
        /// graphics get the click-to-select handler and whether the layer feeds FeatureDataGrid.
        /// </summary>
        internal GraphicsLayer AvailableCandidatesGraphicsLayer { get; set; }
        /// <summary>
        /// The reference to graphics layer which contains selected candidate graphic.
        /// </summary>
        internal GraphicsLayer SelectedCandidateGraphicsLayer { get; set; }
        /// <summary>
        /// Decides where the location comes from. Address mapping is tried first, then coordinate
        /// mapping, then the shape field. Many methods read it directly without a null check.
        /// </summary>
        internal LocationFieldConfiguration LocationFieldConfiguration { get; set; }
        /// <summary>
        /// Holds one of Normal, SelectingCandidates or FixingLocation. The checked and unchecked
        /// handlers of the two toggle buttons set it, and it gates candidate clicks and the ribbon
        /// button states.
        /// </summary>
        private OperationMode OperationMode { get; set; }
        /// <summary>
        /// The form elements of the page. checkIfCurrentAddressFieldsHasChanged scans them from
        /// last to first, and the same list is handed to WebFormFieldsHelper.
        /// </summary>
        private List<FormUIElement> FormUIElements { get; set; }
        /// <summary>
        /// Attributes are written here in step with the page form fields by
        /// updateItemAttributesInListItemRecordAndDOM and readAddressInputFromFormFields.
        /// Coordinates and the shape are read back from here in view mode.
        /// </summary>
        internal SharePointListItem ListItem { get; set; }
        private WebFormFieldsHelper WebFormFieldsHelper { get; set; }
        private Guid AssociatedTaskListId { get; set; }
        /// <summary>
        /// When false, and ColumnValue.AssociatedTaskListItemId is zero or more, SelectionUnchecked
        /// asks whether to close the associated task.
        /// </summary>
        private bool IsAssociatedTaskItemComplete { get; set; }

        /// <summary>
        /// Target height for the expand animation, starting at 150. collapseDataGrid saves the
        /// current row height here, so the next expand returns the grid to the size the user left
        /// it at.
        /// </summary>
        private double featureDataGridHeight = 150d;
        /// <summary>
        /// Size applied to marker symbols from the configuration provider and to the fallback image
        /// symbol. Example: a provided simple marker symbol of any size is reset to 32.
        /// </summary>
        private int defaultSymbolSize = 32;
        #endregion

        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="LocationOnMapControl"/> class.
        /// </summary>
        /// <param name="parser">The argument parser.</param>
        /// <exception cref="System.ArgumentNullException">
        /// If the argument passed in is <c>null</c>,
        /// or the root site URL which is gotten from parser is <c>null</c> or empty,
        /// or the site URL which is gotten from parser is <c>null</c> or empty
        /// </exception>
        public LocationOnMapControl(StartupArgumentParser parser)
        {
            // The three argument checks run before any field is set. A missing parser, root site
            // URL or site URL therefore throws before the control holds any state.
            if (null == parser)
            {
                throw new ArgumentNullException(Strings.ExceptionParser);
            }
            if (string.IsNullOrEmpty(parser.RootSiteUrl))
            {
                throw new ArgumentNullException(Strings.ExceptionParserRootSiteUrl);
            }
            if (string.IsNullOrEmpty(parser.SiteUrl))
            {
                throw new ArgumentNullException(Strings.ExceptionParserSiteUrl);
            }

            Parser = parser;
            RootSiteUrl = parser.RootSiteUrl;
            SiteUrl = parser.SiteUrl;
            WebApplicationUrl = parser.WebApplicationUrl;
            Sharepointserverversion = parser.SharePointServerVersion;
            HiddenFieldClientId = parser.HiddenFieldClientId;
            CloseAssociatedTaskHiddenFieldClientId = parser.CloseAssociatedTaskHiddenFieldClientId;
            IsEditMode = parser.IsEditMode;
            this.ListItem = parser.SharePointListItem;
            this.FormUIElements = parser.FormUIElements;
            this.IsAssociatedTaskItemComplete = parser.IsAssociatedTaskItemComplete;
            this.AssociatedTaskListId = parser.AssociatedTaskListId;
            // The helper shares the same FormUIElements list. It is used later to read address and
            // coordinate inputs from the page and to write updated values back into it.
            this.WebFormFieldsHelper = new WebFormFieldsHelper(this.FormUIElements);
            this.LocationFieldConfiguration = parser.LocationFieldConfiguration;
            this.EncodedEntityInstanceId = parser.EncodedEntityInstanceId;
            this.EntityName = parser.EntityName;
            this.EntityNameSpace = parser.EntityNameSpace;
            this.ReadItemMethodName = parser.ReadItemMethodName;

            // InitializeComponent must run before the named XAML elements are touched below.
            // registerScriptComponent then exposes handleCommand to page script.
            InitializeComponent();
            registerScriptComponent();

            // The animation drives a row height through the attached property
            // RowDefinitionBinder.RowHeightProperty. expandDataGrid and collapseDataGrid only set
            // its To value and begin the storyboard.
            Storyboard.SetTargetProperty(FeatureDataGridSizeAnimation, new PropertyPath(RowDefinitionBinder.RowHeightProperty));
            // In view mode the expand/collapse buttons, the splitter and the shadow are hidden, so
            // the candidate grid cannot be opened from the control itself.
            if (!parser.IsEditMode)
            {
                // hide the expand/collapse buttons, shadow and splitter on views
                ExpandCollapseButtonGrid.Visibility = Visibility.Collapsed;
                GridSplitter.Visibility = Visibility.Collapsed;
                SidePanelShadowRectangle.Visibility = Visibility.Collapsed;
            }

            // When the parser carries no column value, ColumnValue stays null.
            // addLocationOnMapGraphicLayers then skips the address branch and uses coordinates or
            // the shape field instead.
            if (null != parser.LocationOnMapColumnValue)
            {
                ColumnValue = parser.LocationOnMapColumnValue;
            }
            DataContext = ColumnValue;

            // Loading starts with the configuration store. Its completion handler loads the map
            // configuration file, and that handler creates the map. If the store fails, only a
            // message is shown and the map is never created.
            ConfigurationStoreProvider configurationStoreProvider = new SharePointConfigurationStoreProvider(RootSiteUrl, SiteUrl)
            {
                Dispatcher = Dispatcher,
                ConfigurationStore = parser.ConfigurationStore
            };
            configurationStoreProvider.GetConfigurationStoreCompleted += new EventHandler<GetConfigurationStoreCompletedEventArgs>(ConfigurationStoreProvider_GetConfigurationStoreCompleted);
            configurationStoreProvider.GetConfigurationStoreFailed += new EventHandler<ExceptionEventArgs>(ConfigurationStoreProvider_GetConfigurationStoreFailed);
            configurationStoreProvider.GetConfigurationStoreAsync(null);

            // When an external entity is named, four nested queries run one after another: the
            // entity, its system, the system's instances, and then the first instance. A failure
            // at any step shows its message through Dispatcher.BeginInvoke and stops the chain,
            // leaving lsi null.
            if (!string.IsNullOrEmpty(this.EntityNameSpace) && !string.IsNullOrEmpty(this.EntityName))
            {
                this.context = new ClientContext(this.SiteUrl);
                entity = context.Web.GetEntity(this.EntityNameSpace, this.EntityName);
                this.context.Load(entity);
                this.context.ExecuteQueryAsync(delegate(object o, ClientRequestSucceededEventArgs e)
                {
                    LobSystem lobSystem = entity.GetLobSystem();
                    context.Load(lobSystem);
                    context.ExecuteQueryAsync(delegate(object o1, ClientRequestSucceededEventArgs e1)
                    {
                        LobSystemInstanceCollection lobSystemInstances = lobSystem.GetLobSystemInstances();
                        context.Load(lobSystemInstances);
                        this.context.ExecuteQueryAsync(delegate(object o2, ClientRequestSucceededEventArgs e2)
                        {
                            // Only the first system instance is used. It is loaded by one more
                            // query before being stored.
                            Microsoft.BusinessData.MetadataModel.LobSystemInstance lsi = lobSystemInstances[0];
                            context.Load(lsi);
                            context.ExecuteQueryAsync(delegate(object o3, ClientRequestSucceededEventArgs e3)
                            {
                                // The field is assigned only in the final callback. This way
                                // updateAddressFieldsFromDictionary never sees an instance that
                                // has not finished loading.
                                this.lsi = lsi;
                            }
                            ,
                            delegate(object o4, ClientRequestFailedEventArgs e4)
                            {
                                Dispatcher.BeginInvoke(() =>
                                {
                                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(e4.Message, LocalizableStrings.ErrorCaption, MessageBoxButton.OK);
                                });
                            }
                            );
                        }, delegate(object o5, ClientRequestFailedEventArgs e5)
                        {
                            Dispatcher.BeginInvoke(() =>
                            {
                                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(e5.Message, LocalizableStrings.ErrorCaption, MessageBoxButton.OK);
                            });
                        });
                    },
                    delegate(object o6, ClientRequestFailedEventArgs e6)
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(e6.Message, LocalizableStrings.ErrorCaption, MessageBoxButton.OK);
                        });
                    });
                },
                delegate(object o7, ClientRequestFailedEventArgs e7)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(e7.Message, LocalizableStrings.ErrorCaption, MessageBoxButton.OK);
                    });
                });
            }
        }

        /// <summary>
        /// Gets or sets the configuration store.
        /// </summary>
        /// <value>
        /// The configuration store.
        /// </value>
        private ConfigurationStore ConfigurationStore { get; set; }

        /// <summary>
        /// Handles the GetConfigurationStoreFailed event of the configurationStoreProvider control.
        /// </summary>
        /// <remarks>
        /// If geometry services are not configured, then the map doesn't know how to project to appropriate spatial reference.
        /// If point can't be projected, the location can't be properly communicated.
        /// Hence this exception case has to be handled. 
        /// </remarks>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExceptionEventArgs"/> instance containing the event data.</param>
        private void ConfigurationStoreProvider_GetConfigurationStoreFailed(object sender, ExceptionEventArgs e)
        {
            // The configuration store supplies the geometry service URL that every projection in
            // this control uses. That is why a failure here is reported as a geometry services
            // problem.
            Dispatcher.BeginInvoke(() => ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgUnableToGetGeometryServicesFromConfigurationStore));
        }

        /// <summary>
        /// Handles the GetConfigurationStoreCompleted event of the configurationStoreProvider control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GetConfigurationStoreCompletedEventArgs"/> instance containing the event data.</param>
        private void ConfigurationStoreProvider_GetConfigurationStoreCompleted(object sender, GetConfigurationStoreCompletedEventArgs e)
        {
            // The store is saved before the map exists because later projections, and the default
            // locator lookup in GetLocatorInfo, read it.
            this.ConfigurationStore = e.ConfigurationStore;
            FileConfigurationProvider fileConfigurationProvider = new FileConfigurationProvider()
            {
                ConfigurationFile = new DataFile()
                {
                    IsUrl = true,
                    Path = Parser.StartupConfigurationFileUrl
                }
            };

            fileConfigurationProvider.GetConfigurationAsync(
                                        null,
                                        new EventHandler<GetConfigurationCompletedEventArgs>(
                                            fileConfigurationProvider_GetConfigurationCompleted),
                                        new EventHandler<ExceptionEventArgs>(fileConfigurationProvider_GetConfigurationFailed));
        }

        private void fileConfigurationProvider_GetConfigurationFailed(object sender, ExceptionEventArgs e)
        {
            Dispatcher.BeginInvoke(() => ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgUnableToReadDefaultMapDocument));
        }

        /// <summary>
        /// Handles the GetConfigurationCompleted event of the fileConfigurationProvider control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GetConfigurationCompletedEventArgs"/> instance containing the event data.</param>
        private void fileConfigurationProvider_GetConfigurationCompleted(object sender, GetConfigurationCompletedEventArgs e)
        {
            // A null map ends initialization silently. No layers are added and
            // ControlInitializeComplete is never raised.
            if (null == e.Map)
            {
                return;
            }
            Map = e.Map;
            // The subscription is made before the graphics layers are created and before the map
            // is shown, so Layers_LayersInitialized sees the first initialization.
            Map.Layers.LayersInitialized += Layers_LayersInitialized;

            // The extent comes from the selected candidate, the coordinate fields or the shape
            // field. It replaces the map's configured extent only when its spatial reference
            // equals the map's; otherwise the configured extent stays.
            Envelope extent = addLocationOnMapGraphicLayers();
            if (extent != null)
            {
                if (extent.SpatialReference != null && extent.SpatialReference.Equals(Map.SpatialReference))
                {
                    Map.Extent = extent;
                }
            }
            // The map is placed in the visual tree last, after its layers and extent are set up.
            MapContainer.Content = Map;
        }

        private void Layers_LayersInitialized(object sender, EventArgs args)
        {
            OnMapLayersInitialized(args);
            // MapLayersInitialized is raised every time. ControlInitializeComplete is raised only
            // when the map holds more than two layers; with two or fewer it is not raised.
            if (Map.Layers.Count > 2)
            {
                OnControlInitializeComplete(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds location on map graphic layers.
        /// </summary>
        /// <returns>
        /// The extent of the selected candidate[if there's any and their spatial reference is same as map's.]
        /// </returns>
        private Envelope addLocationOnMapGraphicLayers()
        {
            Envelope extent = null;
            // Branch order: address candidates are used when ColumnValue has them and address
            // fields are mapped. Otherwise configured coordinate fields are used. Otherwise a
            // named shape field is used. With none of these, no graphics layer is created here.
            if (this.ColumnValue != null && this.ColumnValue.AddressCandidates != null && this.LocationFieldConfiguration != null
                && this.LocationFieldConfiguration.AddressFieldsMapping != null)
            {
                // In edit mode, get the candidates from the column value
                // SelectedCandidate is part of AddressCandidates list in edit mode
                List<AddressCandidateExtension> selectedCandidateExtension = new List<AddressCandidateExtension>();
                // Only the selected candidate goes into the selected layer. When there is none,
                // the list stays empty and the layer is added with no graphics.
                if (this.ColumnValue.SelectedCandidate != null)
                {
                    selectedCandidateExtension.Add(this.ColumnValue.SelectedCandidate);
                    if (this.ColumnValue.SelectedCandidate.Location != null)
                    {
                        extent = this.ColumnValue.SelectedCandidate.Location.Extent;
                        // An extent with no spatial reference is stamped with WKID 4326. The
                        // caller's equality test against the map's spatial reference can then
                        // succeed when the map uses it.
                        if (extent != null && extent.SpatialReference == null)
                        {
                            extent.SpatialReference = new SpatialReference(4326);
                        }
                    }
                }

                // A fresh layer is created under the fixed ID. Its graphics, symbol and map
                // membership are filled in asynchronously by addAddressCandidatesToGraphicsLayer.
                SelectedCandidateGraphicsLayer = new GraphicsLayer()
                {
                    ID = SelectedCandidateGraphicsLayerId
                };
                addMapTipFieldsToGraphicsLayer(SelectedCandidateGraphicsLayer);
                addAddressCandidatesToGraphicsLayer(selectedCandidateExtension, SelectedCandidateGraphicsLayer);

                // The candidates layer exists only in edit mode and starts invisible.
                // btnSelectLocation_Checked shows it and UnselectGraphicsAndCollapseGrid hides it
                // again.
                if (this.IsEditMode)
                {
                    // configure the available candidate layer [only in edit mode]
                    AvailableCandidatesGraphicsLayer = new GraphicsLayer()
                    {
                        Visible = false
                    };
                    addMapTipFieldsToGraphicsLayer(AvailableCandidatesGraphicsLayer);
                    addAddressCandidatesToGraphicsLayer(this.ColumnValue.AddressCandidates ?? new List<AddressCandidateExtension>(), AvailableCandidatesGraphicsLayer);
                }
            }
            else if (this.LocationFieldConfiguration.CoordinateFieldsMapping != null
                     && this.LocationFieldConfiguration.CoordinateFieldsMapping.IsConfigured)
            {
                // updateLocationBasedOnCoordinateFields builds the selected layer itself and
                // returns a point, or null. A returned point becomes a zero-size envelope, which
                // the caller applies only if spatial references match.
                MapPoint coordinates = updateLocationBasedOnCoordinateFields();
                if (coordinates != null)
                {
                    extent = new Envelope(coordinates, coordinates);
                    extent.SpatialReference = coordinates.SpatialReference;
                }
            }
            else if (this.LocationFieldConfiguration.ShapeFieldMapping != null && this.LocationFieldConfiguration.ShapeFieldMapping.ShapeFieldName != null)
            {
                UpdateLocationBasedOnShapeColumn(out extent);
            }

            // The ribbon button states are refreshed whichever branch ran, including when none
            // did.
            enableDisableButtonBasedOnOperationMode();
            return extent;
        }

        /// <summary>
        /// Called when [map layers initialized].
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnMapLayersInitialized(EventArgs args)
        {
            if (MapLayersInitialized != null)
            {
                MapLayersInitialized(this, args);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current map's spatial reference is same as GCS_WGS_1984.
        /// </summary>
        /// <value><c>true</c> if the map is in GCS; otherwise, <c>false</c>.</value>
        private bool IsMapInGCS
        {
            get
            {
                // Needs Map to be set. Equality with the GCS constant decides whether candidates
                // are projected and which zoom padding zoomToExtent uses.
                return this.Map.SpatialReference.Equals(SPConstants.GCSSpatialReference);
            }
        }

        /// <summary>
        /// Adds address candidates into a given graphics lyaer.
        /// </summary>
        /// <param name="addressCandidateExtension">the address candidates to add </param>
        /// <param name="graphicsLayer">the graphics layer to hold candidates</param>
        private void addAddressCandidatesToGraphicsLayer(List<AddressCandidateExtension> addressCandidateExtension, GraphicsLayer graphicsLayer)
        {
            // creates graphics for address candidate and adds it to a graphcis layer
            List<Graphic> graphics = createGraphicsFromAddressCandidates(addressCandidateExtension);
            if (graphics == null)
            {
                return;
            }

            // Without projection, graphics go straight into the layer. An empty list also takes
            // this path, so the layer still gets its symbol and joins the map. Otherwise graphics
            // are added only when the geometry service finishes projecting them; on failure the
            // error is logged and shown and the layer gets none.
            if (IsMapInGCS || graphics.Count < 1)
            {
                addGraphicsToGraphicsLayer(graphics, graphicsLayer);
            }
            else // Project the geometries to Map's spatial reference and then add them to candidates layer
            {
                GeometryServiceOperationHelper helper = new GeometryServiceOperationHelper(new ConfigurationStoreHelper().GetGeometryServiceUrl(ConfigurationStore));
                helper.ProjectGraphicsCompleted += new EventHandler<ProjectGraphicsCompletedEventArgs>((o, e) =>
                {
                    addGraphicsToGraphicsLayer(e.Graphics, graphicsLayer);
                });
                helper.GeometryServiceOperationFailed += new EventHandler<ExceptionEventArgs>((o, e) =>
                {
                    Logger.Instance.LogError(e.Exception);
                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgErrorProjectingGraphics + Environment.NewLine + (e.Exception != null ? e.Exception.Message : ""));
                });

                // if the spatial reference is null, set it to that of the Locator Task
                // if the locator task is null, set it to GCS spatial reference
                foreach (Graphic graphic in graphics)
                {
                    // Geometry without a spatial reference is given the locator's reference when
                    // one is configured, and GCS otherwise. The projection request then has a
                    // source reference. Graphics that already carry one are left alone.
                    if (graphic.Geometry != null
                        && graphic.Geometry.SpatialReference == null)
                    {
                        if (LocationFieldConfiguration != null
                            && LocationFieldConfiguration.LocatorInfo != null
                            && LocationFieldConfiguration.LocatorInfo.SpatialReference != null)
                        {
                            graphic.Geometry.SpatialReference = LocationFieldConfiguration.LocatorInfo.SpatialReference;
                        }
                        else
                        {
                            graphic.Geometry.SpatialReference = SPConstants.GCSSpatialReference;
                        }
                    }
                }

                // The target is the map's own spatial reference, so projected candidates line up
                // with the base layers.
                helper.ProjectGraphics(graphics, Map.SpatialReference);
            }
        }

        /// <summary>
        /// Adds  coordinate into a given graphics lyaer.
        /// </summary>
        /// <param name="coordinate">the coordinate to add </param>
        /// <param name="graphicsLayer">the graphics layer to hold coordinates</param>
        private void addCoordinateToGraphicsLayer(MapPoint coordinate, GraphicsLayer graphicsLayer)
        {
            // creates graphics for address candidate and adds it to a graphcis layer
            Graphic graphic = createGraphicFromCoordinates(coordinate);
            if (graphic == null)
            {
                return;
            }

            // Unlike the candidate path, a single graphic is projected whenever its spatial
            // reference differs from the map's.
            AddGraphicToGraphicsLayer(graphicsLayer, graphic);
        }

        /// <summary>
        /// Adds the graphic to graphics layer.
        /// </summary>
        /// <param name="graphicsLayer">The graphics layer.</param>
        /// <param name="graphic">The graphic.</param>
        private void AddGraphicToGraphicsLayer(GraphicsLayer graphicsLayer, Graphic graphic)
        {
            var graphics = new List<Graphic>();
            graphics.Add(graphic);

            // A null spatial reference counts as different, so such a graphic always goes through
            // projection after a default reference is assigned below.
            if (graphic.Geometry.SpatialReference != null && graphic.Geometry.SpatialReference.Equals(Map.SpatialReference))
            {
                addGraphicsToGraphicsLayer(graphics, graphicsLayer);
            }
            else // Project the geometries to Map's spatial reference and then add them to candidates layer
            {
                GeometryServiceOperationHelper helper = new GeometryServiceOperationHelper(new ConfigurationStoreHelper().GetGeometryServiceUrl(ConfigurationStore));
                helper.ProjectGraphicsCompleted += new EventHandler<ProjectGraphicsCompletedEventArgs>((o, e) =>
                {
                    addGraphicsToGraphicsLayer(e.Graphics, graphicsLayer);
                });
                helper.GeometryServiceOperationFailed += new EventHandler<ExceptionEventArgs>((o, e) =>
                {
                    Logger.Instance.LogError(e.Exception);
                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgErrorProjectingGraphics + Environment.NewLine + (e.Exception != null ? e.Exception.Message : ""));
                });

                // if the spatial reference is null, set it to that of the Locator Task
                // if the locator task is null, set it to GCS spatial reference
                if (graphics[0].Geometry != null
                    && graphics[0].Geometry.SpatialReference == null)
                {
                    if (LocationFieldConfiguration != null
                        && LocationFieldConfiguration.LocatorInfo != null
                        && LocationFieldConfiguration.LocatorInfo.SpatialReference != null)
                    {
                        graphics[0].Geometry.SpatialReference = LocationFieldConfiguration.LocatorInfo.SpatialReference;
                    }
                    else
                    {
                        graphics[0].Geometry.SpatialReference = SPConstants.GCSSpatialReference;
                    }
                }

                helper.ProjectGraphics(graphics, Map.SpatialReference);
            }
        }

        /// <summary>
        /// Creates the graphics from address candidates.
        /// </summary>
        /// <param name="addressCandidates">The address candidates.</param>
        /// <returns>The graphics created.</returns>
        private List<Graphic> createGraphicsFromAddressCandidates(List<AddressCandidateExtension> addressCandidates)
        {
            // Null input yields null and callers then add nothing. Null candidates and candidates
            // without a location are skipped, so the result can be shorter than the input.
            if (addressCandidates == null)
            {
                return null;
            }

            var graphics = new List<Graphic>();
            foreach (AddressCandidateExtension c in addressCandidates)
            {
                if (c != null && c.Location != null)
                {
                    var graphic = new ESRI.ArcGIS.Client.Graphic
                    {
                        Geometry = c.Location
                    };

                    if (c.Attributes != null)
                    {
                        foreach (var attributeKVP in c.Attributes)
                        {
                            // Candidate attributes are copied first, then Address and Score are
                            // written over any keys of the same name. The map tip fields and
                            // setGraphicAsSelectedCandidateAfterProjectingToGCS read these two
                            // keys.
                            graphic.Attributes.Add(attributeKVP.Key, attributeKVP.Value);
                        }
                    }

                    graphic.Attributes["Address"] = c.Address;
                    graphic.Attributes["Score"] = c.Score;
                    graphics.Add(graphic);
                }
            }

            return graphics;
        }

        /// <summary>
        /// Creates the graphic from coordinates.
        /// </summary>
        /// <param name="coordinates">The coordinate object.</param>
        /// <returns>The graphics created.</returns>
        private Graphic createGraphicFromCoordinates(MapPoint coordinates)
        {
            if (coordinates == null)
            {
                return null;
            }

            var graphic = new ESRI.ArcGIS.Client.Graphic
            {
                Geometry = coordinates
            };

            // X and Y are stored under the names that addCoordinateMapTipFieldsToGraphicsLayer
            // lists, so the map tip shows them as longitude and latitude.
            graphic.Attributes["Longitude"] = coordinates.X;
            graphic.Attributes["Latitude"] = coordinates.Y;
            return graphic;
        }
        
        /// <summary>
        /// Adds the graphics to graphics layer.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        /// <param name="graphicsLayer">The graphics layer.</param>
        private void addGraphicsToGraphicsLayer(IList<Graphic> graphics, GraphicsLayer graphicsLayer)
        {
            if (graphicsLayer == null)
            {
                return;
            }
            
            // Decided by reference once, before the asynchronous symbol callback, so the callback
            // treats the layer the same way even if the property is replaced meanwhile.
            bool isCandidatesLayer = graphicsLayer == AvailableCandidatesGraphicsLayer;

            foreach (var graphic in graphics)
            {
                if (isCandidatesLayer)
                {
                    // Every candidate graphic gets a click handler. selectTheClickedOnGraphic
                    // ignores the click unless the control is selecting candidates.
                    graphic.MouseLeftButtonUp += new MouseButtonEventHandler((o, e) =>
                    {
                        selectTheClickedOnGraphic(o as Graphic);
                    });
                }
               
                // Graphics are added before the symbol is known. The renderer is set, and the
                // layer joins the map, only in one of the two provider callbacks below.
                graphicsLayer.Graphics.Add(graphic);
            }
            
            // A new provider is created for each call. On success the returned symbol is resized
            // when it is one of the two marker types; any other symbol keeps its size.
            var configProvider = new SharePointSymbolConfigProvider(RootSiteUrl, SiteUrl, WebApplicationUrl, Sharepointserverversion, Dispatcher);
            configProvider.GetDefaultSymbolCompleted += new EventHandler<GetDefaultSymbolCompletedEventArgs>((o, e1) =>
            {
                ESRI.ArcGIS.Client.Symbols.Symbol symbol =  e1.DefaultSymbol.Symbol;
                ESRI.ArcGIS.Mapping.Core.Symbols.MarkerSymbol ms = symbol as ESRI.ArcGIS.Mapping.Core.Symbols.MarkerSymbol;
                if (ms != null)
                {
                    ms.Size = defaultSymbolSize;
                }
                else
                {
                    ESRI.ArcGIS.Client.Symbols.SimpleMarkerSymbol sms = symbol as ESRI.ArcGIS.Client.Symbols.SimpleMarkerSymbol;
                    if(sms !=null)
                    {
                        sms.Size = defaultSymbolSize;
                    }
                }
               
                AddGraphicsLayer(symbol, graphicsLayer, isCandidatesLayer);
            });
            configProvider.GetDefaultSymbolFailed += new EventHandler<ExceptionEventArgs>((o, e1) =>
            {
                // The fallback symbol is an image under the web application's layouts path.
                // Example: with version "2013" the URL contains
                // "/_layouts/15/ESRI.ArcGIS.Mapping.SharePoint/images/DefaultPointMarkerSymbol.png";
                // any other version string drops the "15/".
                ESRI.ArcGIS.Mapping.Core.Symbols.ImageFillSymbol symbol = new ESRI.ArcGIS.Mapping.Core.Symbols.ImageFillSymbol()
                {
                    Fill = new ImageBrush()
                    {
                        ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(WebApplicationUrl + "/_layouts/"
                                                                                                 + (this.Sharepointserverversion == "2013"
                                                                                                    ? "15/"
                                                                                                    : "") +
                                                                                                 "ESRI.ArcGIS.Mapping.SharePoint/images/DefaultPointMarkerSymbol.png",
                                                                                             UriKind.Absolute))
                    },
                    OffsetX = 0.5,
                    Size = defaultSymbolSize,
                    OffsetY = 1.0,
                    OriginX = 0.5,
                    OriginY = 0.5
                };
                AddGraphicsLayer(symbol, graphicsLayer, isCandidatesLayer);
            });
            // The symbol type comes from the layer's first graphic, which may predate this call.
            // An empty layer asks for Unknown.
            ESRI.ArcGIS.Mapping.Core.GeometryType geometryType = GetGeometryTypeFromGraphic(graphicsLayer.Graphics.ElementAtOrDefault(0));
            configProvider.GetDefaultSymbol(geometryType);
        }

        /// <summary>
        /// Adds the graphics layer.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="graphicsLayer">The graphics layer.</param>
        /// <param name="isCandidatesLayer">if set to <c>true</c> [is candidates layer].</param>
        private void AddGraphicsLayer(ESRI.ArcGIS.Client.Symbols.Symbol symbol, GraphicsLayer graphicsLayer, bool isCandidatesLayer)
        {
            // The renderer is replaced on every call. The Contains check keeps a layer that is
            // filled more than once from being added to the map twice.
            graphicsLayer.Renderer = new SimpleRenderer()
            {
                Symbol = symbol
            };

            if (!Map.Layers.Contains(graphicsLayer))
            {
                Map.Layers.Add(graphicsLayer);
            }
            // The candidates layer is bound to FeatureDataGrid. Any other layer that has graphics
            // triggers a zoom to their combined extent each time it is filled.
            if (isCandidatesLayer)
            {
                FeatureDataGrid.GraphicsLayer = AvailableCandidatesGraphicsLayer;
            }
            else
            {
                if (graphicsLayer.Graphics.Count > 0)
                {
                    zoomToExtent(getExtentOfGraphicsLayer(graphicsLayer));
                }
            }
        }

        /// <summary>
        /// Selects the clicked on graphic.
        /// </summary>
        /// <param name="graphic">The graphic.</param>
        private void selectTheClickedOnGraphic(Graphic graphic)
        {
            // Clicks count only in SelectingCandidates mode, and clicking an already selected
            // graphic does nothing. Otherwise both layers are cleared first, so exactly one
            // graphic ends up selected.
            if (this.OperationMode != OperationMode.SelectingCandidates || null == graphic)
            {
                return;
            }
            if (!graphic.Selected)
            {
                unSelectAllGraphicsInLayer(AvailableCandidatesGraphicsLayer);
                unSelectAllGraphicsInLayer(SelectedCandidateGraphicsLayer);
                graphic.Select();
            }
        }

        /// <summary>
        /// Unselects all graphics in layer.
        /// </summary>
        /// <param name="graphicsLayer">The graphics layer.</param>
        private static void unSelectAllGraphicsInLayer(GraphicsLayer graphicsLayer)
        {
            if (graphicsLayer != null)
            {
                // Selected graphics are collected into a list first, so SelectedGraphics is not
                // enumerated while UnSelect changes the selection.
                List<Graphic> selectedGraphic = new List<Graphic>();
                foreach (Graphic graphic in graphicsLayer.SelectedGraphics)
                {
                    if (graphic.Selected)
                    {
                        selectedGraphic.Add(graphic);
                    }
                }
                foreach (Graphic graphicToUnSelect in selectedGraphic)
                {
                    graphicToUnSelect.UnSelect();
                }
            }
        }

        private ESRI.ArcGIS.Mapping.Core.GeometryType GetGeometryTypeFromGraphic(Graphic graphic)
        {
            if (graphic != null)
            {
                // An Envelope is treated as a polygon. A null graphic, or any other geometry,
                // gives Unknown.
                if (graphic.Geometry is MapPoint)
                {
                    return ESRI.ArcGIS.Mapping.Core.GeometryType.Point;
                }
                if (graphic.Geometry is Polyline)
                {
                    return ESRI.ArcGIS.Mapping.Core.GeometryType.Polyline;
                }
                if (graphic.Geometry is Polygon || graphic.Geometry is Envelope)
                {
                    return ESRI.ArcGIS.Mapping.Core.GeometryType.Polygon;
                }
            }
            return ESRI.ArcGIS.Mapping.Core.GeometryType.Unknown;
        }

        /// <summary>
        /// Gets the extent of a given graphics lyaer.
        /// </summary>
        /// <param name="graphicsLayer">The graphics layer.</param>
        /// <returns>
        /// The extent of that graphics layer.
        /// </returns>
        private Envelope getExtentOfGraphicsLayer(GraphicsLayer graphicsLayer)
        {
            // The first graphic seeds the bounds and each later one widens them with Min and Max.
            // Points contribute X and Y, other geometries their extent. Example: points (2,5) and
            // (4,1) give xMin 2, yMin 1, xMax 4, yMax 5. A null or empty layer gives an all-zero
            // envelope with no spatial reference.
            double xMin = 0;
            double xMax = 0;
            double yMin = 0;
            double yMax = 0;
            var index = 0;
            if (graphicsLayer != null)
            {
                foreach (Graphic graphic in graphicsLayer.Graphics)
                {
                    if (index == 0)
                    {
                        MapPoint mp = graphic.Geometry as MapPoint;
                        if (mp != null)
                        {
                            xMin = xMax = mp.X;
                            yMin = yMax = mp.Y;
                        }
                        else if (graphic.Geometry.Extent != null)
                        {
                            xMin = graphic.Geometry.Extent.XMin;
                            xMax = graphic.Geometry.Extent.XMax;
                            yMin = graphic.Geometry.Extent.YMin;
                            yMax = graphic.Geometry.Extent.YMax;
                        }
                    }
                    else
                    {
                        MapPoint mp = graphic.Geometry as MapPoint;
                        if (mp != null)
                        {
                            xMin = Math.Min(mp.X, xMin);
                            xMax = Math.Max(mp.X, xMax);
                            yMin = Math.Min(mp.Y, yMin);
                            yMax = Math.Max(mp.Y, yMax);
                        }
                        else if (graphic.Geometry.Extent != null)
                        {
                            xMin = Math.Min(graphic.Geometry.Extent.XMin, xMin);
                            xMax = Math.Max(graphic.Geometry.Extent.XMax, xMax);
                            yMin = Math.Min(graphic.Geometry.Extent.YMin, yMin);
                            yMax = Math.Max(graphic.Geometry.Extent.YMax, yMax);
                        }
                    }
                    index++;
                }
            }
            return new Envelope(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// The passed envelope is changed in place. An envelope without a spatial reference is
        /// assumed to be in the map's.
        /// </summary>
        private void zoomToExtent(Envelope extentUnion)
        {
            if (extentUnion != null)
            {
                if (extentUnion.SpatialReference == null)
                {
                    extentUnion.SpatialReference = Map.SpatialReference;
                }
                // if the extent is zero [i.e, if there's only one candidate], 
                // increase the width and height by the zoom width, adjusted for spatialref units
                if (extentUnion.Width == 0 || extentUnion.Height == 0)
                {
                    double zoomWidth = IsMapInGCS ? 0.008 : LocationFieldConfiguration.GetZoomWidthInMeters();
                    extentUnion.XMax += zoomWidth / 2;
                    extentUnion.XMin -= zoomWidth / 2;

                    extentUnion.YMax += zoomWidth / 2;
                    extentUnion.YMin -= zoomWidth / 2;
                }
                else // else widen the extent by 20% on each side
                {
                    // A non-degenerate extent is widened by about a fifth of its size on each
                    // side, so the outermost graphics are not on the map edge.
                    double zoomSpan = 0.2;
                    extentUnion.XMax += extentUnion.Width * zoomSpan;
                    extentUnion.XMin -= extentUnion.Width * zoomSpan;

                    extentUnion.YMax += extentUnion.Height * zoomSpan;
                    extentUnion.YMin -= extentUnion.Height * zoomSpan;
                }

                Map.ZoomTo(extentUnion);
            }
        }

        /// <summary>
        /// Handles the Completed event of the ToggleFeatureDataGridStoryboard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ToggleFeatureDataGridStoryboard_Completed(object sender, EventArgs e)
        {
            // The storyboard runs for both expand and collapse. The grid's visibility then follows
            // the row's final height, and a height of 0 hides it.
            FeatureDataGrid.Visibility = DataGridRow.Height.Value > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the Click event of the ExpandFeatureDataGridButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ExpandFeatureDataGridButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing false expands the grid without the follow-up zoom to all candidates.
            expandDataGrid(false);
        }

        /// <summary>
        /// Sets the visibility of controls which are shown in the expanded view.
        /// </summary>
        internal void setExpandedControlsVisibility()
        {
            this.CollapseFeatureDataGridButton.Visibility = Visibility.Visible;
            this.ExpandFeatureDataGridButton.Visibility = Visibility.Collapsed;
            this.GridSplitter.Visibility = Visibility.Visible;
            this.FeatureDataGrid.Visibility = Visibility.Visible;
        }

        
        /// <summary>
        /// Expands the data grid container.
        /// </summary>
        /// <param name="zoomToCandidateLayerExtentOnExpandComplete">if set to <c>true</c>, zooms to the candidates layer once the expansion completes.</param>
        private void expandDataGrid(bool zoomToCandidateLayerExtentOnExpandComplete)
        {
            setExpandedControlsVisibility();
            // The grid opens to the height remembered by collapseDataGrid, which is 150 before the
            // first collapse.
            FeatureDataGridSizeAnimation.To = featureDataGridHeight;
            if (zoomToCandidateLayerExtentOnExpandComplete)
            {
                // Removing before adding keeps exactly one copy of the zoom handler attached,
                // however many times the grid is expanded.
                ToggleFeatureDataGridStoryboard.Completed -= onToggleFeatureDataGridStoryBoardComplete;
                ToggleFeatureDataGridStoryboard.Completed += onToggleFeatureDataGridStoryBoardComplete;
            }
            ToggleFeatureDataGridStoryboard.Begin();
            // The map's row span is 3 while the grid is open; collapseDataGrid sets it back to 4.
            Map.SetValue(Grid.RowSpanProperty, 3);
        }

        /// <summary>
        /// Handles the Completed event of the toggleFeatureDataGridStoryBoard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void onToggleFeatureDataGridStoryBoardComplete(object sender, EventArgs e)
        {
            // Zooms to every candidate, whether shown or hidden, using the bounding box from
            // getExtentOfGraphicsLayer.
            if (AvailableCandidatesGraphicsLayer != null)
            {
                zoomToExtent(getExtentOfGraphicsLayer(AvailableCandidatesGraphicsLayer));
            }
        }

        /// <summary>
        /// Handles the Click event of the CollapseFeatureDataGridButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CollapseFeatureDataGridButton_Click(object sender, RoutedEventArgs e)
        {
            collapseDataGrid();
        }

        /// <summary>
        /// Collapses the data grid container.
        /// </summary>
        private void collapseDataGrid()
        {
            // Returning when the grid is already hidden keeps the saved height from being replaced
            // by the collapsed row's zero height.
            if (FeatureDataGrid.Visibility == Visibility.Collapsed)
            {
                return;
            }

            CollapseFeatureDataGridButton.Visibility = Visibility.Collapsed;
            ExpandFeatureDataGridButton.Visibility = Visibility.Visible;

            GridSplitter.Visibility = Visibility.Collapsed;
            // The current row height is saved before collapsing, which includes any resize made
            // with the splitter, so expandDataGrid can restore it.
            featureDataGridHeight = DataGridRow.Height.Value;
            FeatureDataGridSizeAnimation.To = 0;

            ToggleFeatureDataGridStoryboard.Begin();
            Map.SetValue(Grid.RowSpanProperty, 4);
        }

        /// <summary>
        /// Handles the SelectionChanged event of the FeatureDataGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void FeatureDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a row in the grid clears the selection in the selected-candidate layer, so
            // only the grid's choice appears selected.
            if (FeatureDataGrid.SelectedGraphics != null && FeatureDataGrid.SelectedGraphics.Count > 0)
            {
               unSelectAllGraphicsInLayer(SelectedCandidateGraphicsLayer);
            }
        }

        /// <summary>
        /// Projects the new point to GCS at selected graphics geometry has to be projected to GCS and then post the projection,
        /// the location on map column has to be updated.
        /// </summary>
        /// <param name="selectedGraphic">The selected graphic.</param>
        private void projectNewPointToGCSAndUpdateLocationColumnValue(Graphic selectedGraphic)
        {
            // A graphic already in GCS is written out directly; any other graphic is first
            // projected to GCS. In both paths a shape mapping takes precedence. Without one, a
            // coordinate mapping updates the column value. With neither mapping, nothing is
            // written.
            if (selectedGraphic == null)
            {
                return;
            }

            if (selectedGraphic.Geometry != null && selectedGraphic.Geometry.SpatialReference != null &&
                SPConstants.GCSSpatialReference.Equals(selectedGraphic.Geometry.SpatialReference))
            {
                if (this.LocationFieldConfiguration.ShapeFieldMapping == null)
                {
                    if (this.LocationFieldConfiguration.CoordinateFieldsMapping != null)
                    {
                        updateLocationMapColumnValueForCandidate(selectedGraphic);
                    }
                }
                else
                {
                    updateLocationShapeColumn(selectedGraphic);
                }
                return;
            }            

            List<Graphic> graphics = new List<Graphic>();

            // A geometry without a spatial reference came from the map, so it is labelled with the
            // map's reference before projecting.
            if (selectedGraphic.Geometry != null && selectedGraphic.Geometry.SpatialReference == null)
            {
                selectedGraphic.Geometry.SpatialReference = Map.SpatialReference;
            }
            graphics.Add(selectedGraphic);

            GeometryServiceOperationHelper helper = new GeometryServiceOperationHelper(new ConfigurationStoreHelper().GetGeometryServiceUrl(ConfigurationStore));
            helper.ProjectGraphicsCompleted += new EventHandler<ProjectGraphicsCompletedEventArgs>((o, e) =>
            {
                // An empty projection result only logs an error; the column and fields keep their
                // old values.
                if (e.Graphics.Count > 0)
                {
                    if (this.LocationFieldConfiguration.ShapeFieldMapping == null)
                    {
                        if (this.LocationFieldConfiguration.CoordinateFieldsMapping != null)
                        {
                            updateLocationMapColumnValueForCandidate(e.Graphics[0]);
                        }
                    }
                    else
                    {
                        // The geometry has to be projected to GCS because the column locationonmap value is persisted in GCS spatial reference.
                        updateLocationShapeColumn(e.Graphics[0]);
                    }
                }
                else
                {
                    Logger.Instance.LogError(Strings.LogProjectOperationReturnedZeroResults);
                }
            });
            helper.GeometryServiceOperationFailed += new EventHandler<ExceptionEventArgs>((o, e) =>
            {
                Logger.Instance.LogError(e.Exception);
                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgErrorProjectingGraphics + Environment.NewLine + (e.Exception != null ? e.Exception.Message : ""));
            });
            helper.ProjectGraphics(graphics, SPConstants.GCSSpatialReference);
        }

        /// <summary>
        /// Updates the location shape column.
        /// </summary>
        /// <param name="updateGraphicInGCS">The update graphic in gcs.</param>
        private void updateLocationShapeColumn(Graphic updateGraphicInGCS)
        {
           // The shape is written only after the user confirms, serialized to JSON under the
           // attribute name "Shape" in both the form and the list item. Cancelling unchecks Fix
           // Location and leaves the stored shape unchanged.
           ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.ConfirmUpdateShape, LocalizableStrings.ConfirmUpdateShapeCaption, MessageBoxButton.OKCancel, 
               new ESRI.ArcGIS.Mapping.Controls.MessageBoxClosedEventHandler((obj, args) =>
               {
                   if (args.Result == MessageBoxResult.OK)
                   {
                       updateItemAttributesInListItemRecordAndDOM("Shape",
                                                                  JavaScriptGeometrySerializer.Serialize(
                                                                      updateGraphicInGCS.Geometry));
                   }
                   else
                   {
                       unCheckFixLocationButton();
                   }
               }));

        }

        /// <summary>
        /// Updates the location map column value for candidate.
        /// It is assumed that the geometry has been projected to GCS spaical reference.
        /// </summary>
        /// <param name="updateGraphicInGCS">The updated graphic, the geometry of which has been projected to GCS spatialreference.</param>
        private void updateLocationMapColumnValueForCandidate(Graphic updateGraphicInGCS)
        {
            // Only a point can update the column value; any other geometry returns without
            // changes.
            MapPoint geometry = updateGraphicInGCS.Geometry as MapPoint;
            if (geometry == null)
            {
                return;
            }

            // The flag becomes true only when an existing selected location differs in X or Y.
            // Example: old (1, 2) and new (1, 3) gives true. With no selected candidate or no
            // previous location it stays false, so no re-match is offered.
            bool isLocationDifferentFromBestCandidate = false;
            // Update the existing candidate's location, incase you want to fix the selected location.
            if (ColumnValue != null && ColumnValue.SelectedCandidate != null)
            {
                if (ColumnValue.SelectedCandidate.Location != null)
                {
                    isLocationDifferentFromBestCandidate = ColumnValue.SelectedCandidate.Location.X != geometry.X ||
                                                           ColumnValue.SelectedCandidate.Location.Y != geometry.Y;
                }

                // The location of the existing selected candidate is replaced in place, and the
                // JSON in the hidden field is refreshed.
                ColumnValue.SelectedCandidate.Location = geometry;
                // Begin work flow if "auto-start" is enabled
                if (null != LocationFieldConfiguration.WorkflowOptions && LocationFieldConfiguration.WorkflowOptions.AutoStartOnUpdate)
                {
                    ColumnValue.HasSelectionBeenMade = true;
                }
                NotifyColumnValueChanged();
            }
            // The coordinate fields are written even when there is no selected candidate to
            // update.
            updateDOMCoordinateFieldsAndListItemFields(geometry);
            if (isLocationDifferentFromBestCandidate)
            {
                // The re-match prompt appears only outside the test harness and when address
                // fields are configured. OK starts a reverse geocode at the new point. Cancel, or
                // a missing configuration, unchecks Fix Location. An unchanged location leaves the
                // button checked.
                if (!IsRunningInsideTestHarness 
                    && LocationFieldConfiguration != null && LocationFieldConfiguration.AddressFieldsMapping != null && LocationFieldConfiguration.AddressFieldsMapping.IsConfigured)
                {
                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.ConfirmAddressReMatch, LocalizableStrings.FindMatchingAddressCaption, MessageBoxButton.OKCancel,
                                                        new ESRI.ArcGIS.Mapping.Controls.MessageBoxClosedEventHandler((obj, args1) =>
                                                        {
                                                            if (args1.Result == MessageBoxResult.OK)
                                                            {
                                                                locateAddress(geometry);
                                                            }
                                                            else
                                                            {
                                                                unCheckFixLocationButton();
                                                            }
                                                        }));
                }
                else
                {
                    unCheckFixLocationButton();
                }
            }
        }

        /// <summary>
        /// Unchecks the fix location button.
        /// </summary>
        private void unCheckFixLocationButton()
        {
            // Clearing IsChecked runs btnFixLocation_UnChecked when the button was checked. The
            // page script is then asked to untoggle the ribbon button; out of the browser no
            // script object exists and the method stops here.
            btnFixLocation.IsChecked = false;
            ScriptObject obj = getLocationOnMapCustomFieldScriptObject();
            if (obj == null)
            {
                return;
            }

            try
            {
                // Note: when we uncheck the Fix location, we do not need to invoke the command again - Global commands workaround
                isAutomatedClick = true;
                obj.Invoke("_unToggleButton", "ESRI.ArcGIS.Mapping.SharePoint.LocationField.Controls.FixLocation",
                            "ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.FixLocation");
                isAutomatedClick = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Sets the selected graphic as selected candidate.
        /// </summary>
        /// <param name="selectedGraphic">The selected graphic.</param>
        private void setSelectedGraphicAsSelectedCandidate(Graphic selectedGraphic)
        {
            // The chosen graphic replaces everything in the selected layer and is shown
            // unselected. ColumnValue is updated only after its geometry is in GCS.
            if (SelectedCandidateGraphicsLayer != null)
            {
                SelectedCandidateGraphicsLayer.ClearGraphics();

                SelectedCandidateGraphicsLayer.Graphics.Add(selectedGraphic);
                selectedGraphic.UnSelect();
            }

            // A graphic with any other spatial reference, including none, goes through projection;
            // the first projected graphic is then stored.
            if (SPConstants.GCSSpatialReference.Equals(selectedGraphic.Geometry.SpatialReference))
            {
                setGraphicAsSelectedCandidateAfterProjectingToGCS(selectedGraphic);
            }
            else
            {
                GeometryServiceOperationHelper helper =
                    new GeometryServiceOperationHelper(
                        new ConfigurationStoreHelper().GetGeometryServiceUrl(ConfigurationStore));
                helper.ProjectGraphicsCompleted += new EventHandler<ProjectGraphicsCompletedEventArgs>(
                    (o, e) =>
                    {
                        setGraphicAsSelectedCandidateAfterProjectingToGCS(e.Graphics[0]);
                    });
                helper.GeometryServiceOperationFailed += new EventHandler<ExceptionEventArgs>((o, e) =>
                {
                    Logger.Instance.LogError(e.Exception);
                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgErrorProjectingGraphics + Environment.NewLine + (e.Exception != null ? e.Exception.Message : ""));
                });

                List<Graphic> graphics = new List<Graphic>();
                graphics.Add(selectedGraphic);
                helper.ProjectGraphics(graphics, SPConstants.GCSSpatialReference);
            }
        }

        /// <summary>
        /// Sets the graphic which was selected as candidate after projecting to GCS.
        /// </summary>
        /// <param name="selectedGraphic">The selected graphic.</param>
        private void setGraphicAsSelectedCandidateAfterProjectingToGCS(Graphic selectedGraphic)
        {
            if (selectedGraphic == null)
            {
                return;
            }

            // Defaults apply when attributes are missing. Address becomes null when absent or not
            // a string. Score stays 0 unless it is a boxed int, so a double score gives 0. All
            // attributes, including Address and Score, are copied into the new candidate's
            // dictionary.
            string address = null;
            int score = 0;
            Dictionary<string, object> attributes = null;
            if (selectedGraphic.Attributes != null)
            {
                object tempObject;
                if (selectedGraphic.Attributes.TryGetValue("Address", out tempObject))
                {
                    address = tempObject as string;
                }

                if (selectedGraphic.Attributes.TryGetValue("Score", out tempObject) && tempObject is int)
                {
                    score = (int)tempObject;
                }

                attributes = new Dictionary<string, object>();
                foreach (var attributeKVP in selectedGraphic.Attributes)
                {
                    attributes.Add(attributeKVP.Key, attributeKVP.Value);
                }
            }

            // A geometry that is not a point gives the new candidate a null location and skips the
            // coordinate field update below.
            MapPoint mapPoint = selectedGraphic.Geometry as MapPoint;

            // A new candidate object replaces the selected one. AddressCandidates is left as it
            // was.
            ColumnValue.SelectedCandidate = new AddressCandidateExtension(address, mapPoint, score, attributes);

            // Begin work flow if "auto-start" is enabled
            if (null != LocationFieldConfiguration.WorkflowOptions && LocationFieldConfiguration.WorkflowOptions.AutoStartOnUpdate)
            {
                ColumnValue.HasSelectionBeenMade = true;
            }

            NotifyColumnValueChanged();
            updateDOMCoordinateFieldsAndListItemFields(mapPoint);
        }

        /// <summary>
        /// Notifies the column value changed.
        /// </summary>
        protected void NotifyColumnValueChanged()
        {
            if (ColumnValue == null)
            {
                return;
            }
            // The hidden field is written before the event is raised, so handlers already find the
            // page holding the new JSON.
            setValueInHiddentInputElement(HiddenFieldClientId, JsonSerializer.Serialize<LocationOnMapColumnValue>(ColumnValue));
            OnColumnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Sets the value in hiddent input element.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="value">The value.</param>
        private void setValueInHiddentInputElement(string clientId, string value)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                return;
            }
            // An ID with no matching element is ignored without error.
            HtmlElement element = HtmlPage.Document.GetElementById(clientId);
            if (element != null)
            {
                element.SetAttribute("value", value);
            }
        }


        /// <summary>
        /// Handles the Checked event of the btnFixLocation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnFixLocation_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mode and button states change before the layer check. With an empty selected
                // layer the control is in FixingLocation mode but attaches no handlers; unchecking
                // still works, because removing null handlers and skipping a null layer are
                // harmless.
                OperationMode = OperationMode.FixingLocation;
                enableDisableButtonBasedOnOperationMode();
                if (SelectedCandidateGraphicsLayer == null ||
                    SelectedCandidateGraphicsLayer.Graphics.Count < 1)
                {
                    return;
                }
                SelectedCandidateGraphicsLayer.MapTip = null;
                // A new editor is created on every check. It edits only graphics that are not
                // points, started from the mouse-down handler below.
                Editor = new EditGeometry(Map);
                Editor.IsEnabled = true;
                Editor.GeometryEdit += new EventHandler<EditGeometry.GeometryEditEventArgs>(editor_EditCompleted);
                // Each handler is stored in a field as it is subscribed, so
                // btnFixLocation_UnChecked can remove the same delegate instances.
                Map.MouseMove += fixLocationMouseMove = new MouseEventHandler((o, e1) =>
                {
                    if (graphicBeingMoved != null)
                    {
                        // The mouse position is converted to map coordinates, so the point follows
                        // the pointer while the button is held.
                        graphicBeingMoved.Geometry = Map.ScreenToMap(e1.GetPosition(Map));
                    }
                });
                // Any map click ends an active geometry edit.
                Map.MouseClick += fixLocationMouseClick = new EventHandler<ESRI.ArcGIS.Client.Map.MouseEventArgs>((o, e1) => Editor.StopEdit());
                // Releasing the button deselects the dragged graphic, clears the map tip and, for
                // a point, starts projection and the column update before forgetting it.
                Map.MouseLeftButtonUp += fixLocationMouseLeftButtonUp = new MouseButtonEventHandler((o, e1) =>
                {
                    if (graphicBeingMoved != null)
                    {
                        graphicBeingMoved.Selected = false;
                        refreshMapTip();
                        if (graphicBeingMoved.Geometry is MapPoint)
                        {
                            onGraphicMoveComplete(graphicBeingMoved);
                        }
                        graphicBeingMoved = null;
                    }
                });
                // The layer is found by its fixed ID in Map.Layers and remembered for unhooking.
                var graphicsLayer = fixLocationGraphicsLayer = Map.Layers[SelectedCandidateGraphicsLayerId] as GraphicsLayer;
                graphicsLayer.MouseLeftButtonDown += fixLocationGraphicMouseLeftButtonDown = new GraphicsLayer.MouseButtonEventHandler((o, e1) =>
                {
                    // The press is marked handled so the map does not process it further. Points
                    // start a drag; other geometries open the editor.
                    e1.Handled = true;
                    if (e1.Graphic.Geometry is MapPoint)
                    {
                        e1.Graphic.Selected = true;
                        graphicBeingMoved = e1.Graphic;
                    }
                    else
                    {
                        Editor.StartEdit(e1.Graphic);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex);
                throw new ArgumentException(ex.ToString());
            }
        }

        /// <summary>
        /// Handles the EditCompleted event of the editor control.
        /// </summary>
        /// <param name="sender">The editor.</param>
        /// <param name="e">The <see cref="ESRI.ArcGIS.Client.EditGeometry.GeometryEditEventArgs"/> instance containing the event data.</param>
        private void editor_EditCompleted(object sender, EditGeometry.GeometryEditEventArgs e)
        {
            // Only the end of a drag updates the location; other edit actions are ignored. The
            // edited geometry is wrapped in a new graphic with no attributes.
            if (e.Action == EditGeometry.Action.DragEnd)
            {
                // Projection is required at start of next editing session
                Graphic graphic = new Graphic();
                graphic.Geometry = e.Geometry;
                
                projectNewPointToGCSAndUpdateLocationColumnValue(graphic);
            }
        }
        
        /// <summary>
        /// Begins the projection of the moved graphic.
        /// </summary>
        /// <param name="graphic">The graphic.</param>
        internal void onGraphicMoveComplete(Graphic graphic)
        {
            projectNewPointToGCSAndUpdateLocationColumnValue(graphic);
        }

        /// <summary>
        /// Handles the UnChecked event of the btnFixLocation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnFixLocation_UnChecked(object sender, RoutedEventArgs e)
        {
            // Teardown mirrors btnFixLocation_Checked. The editor is null when the check returned
            // early because the layer was empty.
            if (Editor != null)
            {
                Editor.StopEdit();
                Editor.IsEnabled = false;
                Editor.GeometryEdit -= editor_EditCompleted;
                Editor = null;
            }
            Map.MouseMove -= fixLocationMouseMove;
            Map.MouseClick -= fixLocationMouseClick;
            Map.MouseLeftButtonUp -= fixLocationMouseLeftButtonUp;
            if (fixLocationGraphicsLayer != null)
            {
                fixLocationGraphicsLayer.MouseLeftButtonDown -= fixLocationGraphicMouseLeftButtonDown;
                fixLocationGraphicsLayer = null;
            }
            // After teardown the mode is Normal, the ribbon buttons are refreshed, and the map tip
            // is cleared.
            OperationMode = OperationMode.Normal;
            enableDisableButtonBasedOnOperationMode();
            refreshMapTip();
        }

        /// <summary>
        /// Locates the address.
        /// </summary>
        /// <param name="mapPoint">The map point.</param>
        private void locateAddress(MapPoint mapPoint)
        {
            // Nothing happens without a point, a configuration or a locator. Fix Location then
            // stays checked.
            if (mapPoint == null)
            {
                return;
            }

            if (this.LocationFieldConfiguration == null)
            {
                return;
            }

            LocatorInfo locatorInfo = GetLocatorInfo();
            if (locatorInfo == null)
            {
                return;
            }

            // A new locator task is created per call. Its result goes to
            // locatorTask_LocationToAddressCompleted. On failure the error is logged, Fix Location
            // is unchecked and a message is shown. The search tolerance comes from the
            // configuration.
            Locator locatorTask = new Locator(locatorInfo.Url);
            locatorTask.LocationToAddressCompleted += new EventHandler<AddressEventArgs>(locatorTask_LocationToAddressCompleted);
            locatorTask.Failed += new EventHandler<ESRI.ArcGIS.Client.Tasks.TaskFailedEventArgs>((o, e) => {
                Logger.Instance.LogError(e.Error);
                unCheckFixLocationButton();
                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.UnableToReverseGeocodeError, LocalizableStrings.UnableToReverseGeocodeCaption, MessageBoxButton.OK);
            });
           
            locatorTask.LocationToAddressAsync(mapPoint, this.LocationFieldConfiguration.ReverseGeocodeTolerance);
        }

        /// <summary>
        /// Gets the locator info.
        /// </summary>
        /// <returns>The locator info, if the configuration one isn't present, default one from the configuration store.</returns>
        private LocatorInfo GetLocatorInfo()
        {
            // The locator from the field configuration wins. Otherwise the first store locator
            // marked IsDefault is used, and null results when none is marked.
            LocatorInfo result = LocationFieldConfiguration.LocatorInfo;

            if(result == null && this.ConfigurationStore.Locators != null)
            {
                result = this.ConfigurationStore.Locators.FirstOrDefault(l=> l.IsDefault);
            }

            return result;
        }

        /// <summary>
        /// Handles the LocationToAddressCompleted event of the locatorTask control.
        /// </summary>
        /// <remarks>
        /// This event is triggered whenever the user manually re-positions a location on map. 
        /// We try to find the corresponding address candidate using this location.
        /// </remarks>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="AddressEventArgs"/> instance containing the event data.</param>
        private void locatorTask_LocationToAddressCompleted(object sender, AddressEventArgs e)
        {
            Address resultAddress = e.Address;
            // Without an address or location the user is told, and Fix Location stays checked.
            if (resultAddress == null || resultAddress.Location == null)
            {
                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.UnableToReverseGeocodeError, LocalizableStrings.UnableToReverseGeocodeCaption, MessageBoxButton.OK);
                return;
            }

            // The address fields are written even when the returned summary is empty.
            // ColumnValue.LastGeocodedAddress changes only when at least one mapped attribute had
            // a value.
            var address = updateAddressFieldsFromDictionary(resultAddress.Attributes);
            if (!string.IsNullOrEmpty(address))
            {
                ColumnValue.LastGeocodedAddress = address;
                NotifyColumnValueChanged();
            }

            unCheckFixLocationButton();
            refreshMapTip();
        }
        
        /// <summary>
        /// Updates the address fields.
        /// </summary>
        /// <param name="attributes">attributes to update</param>
        /// <returns>A comma separated list of updated attribute values.</returns>
        private string updateAddressFieldsFromDictionary(IDictionary<string, object> attributes)
        {
            // Two independent steps. An optional asynchronous update of the external entity item
            // runs after this method returns. A synchronous loop then writes the form and the list
            // item and builds the returned text, which never depends on the external update.
            StringBuilder attributeValueBuilder = new StringBuilder();

            // The external update runs only when the constructor's query chain finished and a read
            // method name is known.
            if (lsi != null && entity != null && ReadItemMethodName != null && context != null)
            {
                EntityInstance instance = entity.FindSpecificByBdcId(EncodedEntityInstanceId, ReadItemMethodName, lsi);
                context.Load(instance);
                context.ExecuteQueryAsync(
                    delegate(object o, ClientRequestSucceededEventArgs e)
                    {
                        // For each attribute with an address mapping whose mapped name contains
                        // the marker text, the part after the marker names the entity field to
                        // set. Example: a mapped name "A_x003a__x0020_B" sets field "B". Mapped
                        // names without the marker are skipped.
                        foreach (String key in attributes.Keys)
                        {
                            if (this.LocationFieldConfiguration != null && this.LocationFieldConfiguration.AddressFieldsMapping != null)
                            {
                                String val;
                                Object attributeValue = attributes[key];
                                if (this.LocationFieldConfiguration.AddressFieldsMapping.TryGetValue(key, out val))
                                {
                                    String externalFieldName = "_x003a__x0020_";
                                    int index = val.IndexOf(externalFieldName);
                                    if (index > -1)
                                    {
                                        instance[val.Substring(index + externalFieldName.Length)] = attributeValue;
                                    }
                                }
                            }
                        }
                        // Update is queued on the instance, and a second query sends it. Success
                        // and failure are both reported in dialogs through the Dispatcher.
                        instance.Update();
                        context.ExecuteQueryAsync(
                            delegate(object o1, ClientRequestSucceededEventArgs e1)
                            {
                                Dispatcher.BeginInvoke(() =>
                                {
                                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.ExternalTableUpdateSuccess, LocalizableStrings.ExternalTableUpdateSuccessCaption, MessageBoxButton.OK);
                                });
                            }, delegate(object o2, ClientRequestFailedEventArgs e2)
                            {
                                Dispatcher.BeginInvoke(() =>
                                {
                                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(e2.Message, LocalizableStrings.ErrorCaption, MessageBoxButton.OK);
                                });
                            }
                        );
                    }, delegate(object o3, ClientRequestFailedEventArgs e3)
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(e3.Message, LocalizableStrings.ErrorCaption, MessageBoxButton.OK);
                        });
                    }
                );
            }           

            // Mapped attributes are written under their mapped field name and add their non-null
            // values to the summary. Unmapped attributes are written under their own name. Nothing
            // is written when there is no address mapping.
            foreach (string key in attributes.Keys)
            {
                if (this.LocationFieldConfiguration != null && this.LocationFieldConfiguration.AddressFieldsMapping != null)
                {
                    Object attributeValue = attributes[key];
                    string mappedAddressFieldName;

                    // If the +key+ exists, the corresponding internal field will be updated with geocode result
                    if (this.LocationFieldConfiguration.AddressFieldsMapping.TryGetValue(key, out mappedAddressFieldName))
                    {
                        updateItemAttributesInListItemRecordAndDOM(mappedAddressFieldName, attributeValue);

                        if (attributeValue != null) // Add only valid values to the builder
                        {
                            attributeValueBuilder.AppendFormat("{0},", attributeValue.ToString());
                        }
                    }
                    else
                    {
                        updateItemAttributesInListItemRecordAndDOM(key, attributeValue);
                    }
                }
            }

            // The trailing comma is dropped. Example: "1 Main St,Springfield," becomes "1 Main
            // St,Springfield". An empty builder returns an empty string.
            string result = attributeValueBuilder.ToString();
            if (result.Length > 0)
            {
                result = result.Remove(result.Length - 1);
            }

            return result;
        }

        /// <summary>
        /// Updates the DOM co-ordinate fields and list item.
        /// </summary>
        /// <param name="newLocation">The new location.</param>
        private void updateDOMCoordinateFieldsAndListItemFields(MapPoint newLocation)
        {
            if (newLocation == null)
            {
                return;
            }
            
            // Each coordinate goes to its configured field. An empty or "-None-" name falls back
            // to "ShapeX" or "ShapeY", the same defaults updateLocationBasedOnCoordinateFields
            // reads. Numbers are formatted with the current culture by ToString.
            if (this.LocationFieldConfiguration != null && this.LocationFieldConfiguration.CoordinateFieldsMapping != null)
            {
                string xCoordinateFieldName = this.LocationFieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName;
                if (!string.IsNullOrEmpty(xCoordinateFieldName) && !string.Equals(xCoordinateFieldName, "-None-"))
                {
                    updateItemAttributesInListItemRecordAndDOM(xCoordinateFieldName, newLocation.X.ToString());
                }
                else
                {
                    updateItemAttributesInListItemRecordAndDOM("ShapeX", newLocation.X.ToString());
                }

                string yCoordinateFieldName = this.LocationFieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName;
                if (!string.IsNullOrEmpty(yCoordinateFieldName) && !string.Equals(yCoordinateFieldName, "-None-"))
                {
                    updateItemAttributesInListItemRecordAndDOM(yCoordinateFieldName, newLocation.Y.ToString());
                }
                else
                {
                    updateItemAttributesInListItemRecordAndDOM("ShapeY", newLocation.Y.ToString());
                }
            }
        }

        /// <summary>
        /// Updates the item attributes in list item record.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="value">The attribute value.</param>
        private void updateItemAttributesInListItemRecordAndDOM(string attributeName, object value)
        {
            // The value is cleaned once, then written to the form and to the list item, so both
            // hold the same text.
            value = sanitizeAttributeValueForStringData(value);
            this.WebFormFieldsHelper.UpdateDOMValueForProperty(attributeName, value);
            this.UpdateListItemAttributes(attributeName, value);
        }

        /// <summary>
        /// Sanitizes the attribute value for string data.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The sanitized value.</returns>
        private object sanitizeAttributeValueForStringData(object value)
        {
            // Values that are not strings, and empty strings, pass through unchanged. Other
            // strings have runs of spaces collapsed and the ends trimmed. Example: "  12  Main St
            // " becomes "12 Main St". Only the space character is treated this way.
            string valueString = value as string;
            if (string.IsNullOrEmpty(valueString))
            {
                return value;
            }

            string[] splitValues = valueString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitValues == null)
            {
                return value;
            }

            StringBuilder builder = new StringBuilder();
            foreach (var item in splitValues)
            {
                builder.AppendFormat("{0} ", item);
            }

            string result = builder.ToString();
            if (result.Length > 0)
            {
                // Remove ' ' from end of the returned string
                result = result.Remove(result.Length - 1);
            }

            return result;

        }
        /// <summary>
        /// Updates the list item attributes.
        /// </summary>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="attributeValue">The attribute value.</param>
        private void UpdateListItemAttributes(string attributeName, object attributeValue)
        {
            // The indexer adds a missing attribute or overwrites an existing one. Without a list
            // item nothing is stored.
            if (ListItem != null && ListItem.Attributes != null)
            {
                ListItem.Attributes[attributeName] = attributeValue;
            }
        }

        /// <summary>
        /// Updates the location shape column, if there is a value present.
        /// </summary>
        /// <param name="extentInWebMercator">The extent in web mercator.</param>
        private void UpdateLocationBasedOnShapeColumn(out Envelope extentInWebMercator)
        {
            // The out extent stays null unless the list item holds a shape string that
            // deserializes to a geometry.
            extentInWebMercator = null;
            if (this.LocationFieldConfiguration == null
                || this.LocationFieldConfiguration.ShapeFieldMapping == null
                || this.LocationFieldConfiguration.ShapeFieldMapping.ShapeFieldName == null)
            {
                return;
            }

            if (ListItem != null && ListItem.Attributes != null && ListItem.Attributes.ContainsKey(this.LocationFieldConfiguration.ShapeFieldMapping.ShapeFieldName))
            {
                string shapeString = (ListItem.Attributes[this.LocationFieldConfiguration.ShapeFieldMapping.ShapeFieldName]) as string;
                ESRI.ArcGIS.Client.Geometry.Geometry shapeGeometry;
                shapeGeometry = JavaScriptGeometrySerializer.Deserialize(shapeString);
                if (shapeGeometry != null)
                {

                    // The old selected layer leaves the map and a new one takes its ID. The shape
                    // graphic is projected if needed, and the layer rejoins the map once its
                    // symbol arrives.
                    Map.Layers.Remove(SelectedCandidateGraphicsLayer);
                    SelectedCandidateGraphicsLayer = new GraphicsLayer()
                    {
                        ID = SelectedCandidateGraphicsLayerId
                    };
                    var graphic = new ESRI.ArcGIS.Client.Graphic
                    {
                        Geometry = shapeGeometry
                    };
                    AddGraphicToGraphicsLayer(SelectedCandidateGraphicsLayer, graphic);

                    // The extent keeps the shape's own spatial reference. The caller applies it
                    // only when that matches the map's.
                    extentInWebMercator = shapeGeometry.Extent;
                    extentInWebMercator.SpatialReference = shapeGeometry.SpatialReference;
                }
            }
        }


        /// <summary>
        /// Updates the location based on coordinate fields.
        /// </summary>
        /// <returns>
        /// The updated location if it is valid, else <c>null</c>.
        /// </returns>
        private MapPoint updateLocationBasedOnCoordinateFields()
        {
            // These default names are used when no coordinate field name is configured (empty or
            // the placeholder "-None-"), and they match the names written by
            // updateDOMCoordinateFieldsAndListItemFields.
            string triggerAttributeNameLongitude = "ShapeX";
            string triggerAttributeNameLatitude = "ShapeY";

            if (this.LocationFieldConfiguration.CoordinateFieldsMapping != null)
            {
                if (!string.IsNullOrEmpty(this.LocationFieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName) && !string.Equals(this.LocationFieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName, "-None-"))
                {
                    triggerAttributeNameLongitude = this.LocationFieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName;
                }

                if (!string.IsNullOrEmpty(this.LocationFieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName) && !string.Equals(this.LocationFieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName, "-None-"))
                {
                    triggerAttributeNameLatitude = this.LocationFieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName;
                }
            }

            double latitude = 0;
            double longitude = 0;
            
            // View mode reads the saved list item attributes. Edit mode reads the live form inputs
            // and ignores values that came from a hidden input. A value that fails to parse under
            // NumberStyles.Any and the helper's culture leaves the coordinate at 0.
            if (!IsEditMode)
            {
                if (ListItem != null)
                {
                    if (ListItem.Attributes.ContainsKey(triggerAttributeNameLongitude))
                    {
                        object tempObject = ListItem.Attributes[triggerAttributeNameLongitude];
                        double temp;
                        if (tempObject != null && double.TryParse(tempObject.ToString(), NumberStyles.Any, CultureHelper.GetCurrentCulture(), out temp))
                        {
                            longitude = temp;
                        }
                    }

                    if (ListItem.Attributes.ContainsKey(triggerAttributeNameLatitude))
                    {
                        object tempObject = ListItem.Attributes[triggerAttributeNameLatitude];
                        double temp;
                        if (tempObject != null && double.TryParse(tempObject.ToString(), NumberStyles.Any, CultureHelper.GetCurrentCulture(), out temp))
                        {
                            latitude = temp;
                        }
                    }
                }
            }
            else
            {
                bool isValueReadFromHiddenInput;
                object attributeValue = WebFormFieldsHelper.ReadAddressInputForProperty(triggerAttributeNameLongitude, out isValueReadFromHiddenInput);
                if (!isValueReadFromHiddenInput && attributeValue != null)
                {
                    double temp;
                    if (attributeValue != null && double.TryParse(attributeValue.ToString(), NumberStyles.Any, CultureHelper.GetCurrentCulture(), out temp))
                    {
                        longitude = temp;
                    }
                }
                attributeValue = WebFormFieldsHelper.ReadAddressInputForProperty(triggerAttributeNameLatitude, out isValueReadFromHiddenInput);
                if (!isValueReadFromHiddenInput && attributeValue != null)
                {
                    double temp;
                    if (attributeValue != null && double.TryParse(attributeValue.ToString(), NumberStyles.Any, CultureHelper.GetCurrentCulture(), out temp))
                    {
                        latitude = temp;
                    }
                }
            }

            // Zero marks an unset coordinate, so a value that parses to exactly 0 counts as
            // missing. Then null is returned and the layers stay untouched.
            if (longitude == 0)
            {
                return null;
            }

            if (latitude == 0)
            {
                return null;
            }

            // The old selected layer is removed from the map and a fresh one takes its ID.
            Map.Layers.Remove(SelectedCandidateGraphicsLayer);
            SelectedCandidateGraphicsLayer = new GraphicsLayer()
            {
                ID = SelectedCandidateGraphicsLayerId
            };

            // The point carries no spatial reference. The graphics methods below assign a default
            // before projecting when the map needs it.
            MapPoint point = new MapPoint(longitude, latitude);

            // When candidates exist and address fields are mapped, the user is offered a reverse
            // geocode at the new point. Cancelling unchecks Fix Location.
            if (ColumnValue.AddressCandidates != null &&
                this.LocationFieldConfiguration.AddressFieldsMapping.Count > 0)
            {
                // When the coordinate gets updated, the address attributes should be updated
                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.ConfirmAddressReMatch, LocalizableStrings.FindMatchingAddressCaption, MessageBoxButton.OKCancel,
                                                        new ESRI.ArcGIS.Mapping.Controls.MessageBoxClosedEventHandler((obj, args1) =>
                {
                    if (args1.Result == MessageBoxResult.OK)
                    {
                        locateAddress(point);
                    }
                    else
                    {
                        unCheckFixLocationButton();
                    }
                }));
            }

            // With no selected candidate the point is shown with longitude and latitude map tips.
            // Otherwise the selected candidate is moved to the point, the hidden field is
            // refreshed, and it is redrawn with address tips.
            if (ColumnValue.SelectedCandidate == null)
            {
                addCoordinateMapTipFieldsToGraphicsLayer(SelectedCandidateGraphicsLayer);
                addCoordinateToGraphicsLayer(point, SelectedCandidateGraphicsLayer);
            }
            else
            {
                ColumnValue.SelectedCandidate.Location = point;
                NotifyColumnValueChanged();
                var selectedCandidateExtension = new List<AddressCandidateExtension>();
                selectedCandidateExtension.Add(ColumnValue.SelectedCandidate);
                addMapTipFieldsToGraphicsLayer(SelectedCandidateGraphicsLayer);
                addAddressCandidatesToGraphicsLayer(selectedCandidateExtension, SelectedCandidateGraphicsLayer);
            }

            // The returned point is the geographic input converted to Web Mercator with the Bing
            // transform, whatever the map's spatial reference. The caller uses it only when the
            // references match.
            return ESRI.ArcGIS.Client.Bing.Transform.GeographicToWebMercator(new MapPoint(longitude, latitude, new SpatialReference(WKIDs.Geographic)));
        }

        /// <summary>
        /// Adds the map tip fields to graphics layer.
        /// </summary>
        /// <param name="g">The graphics layer.</param>
        private void addMapTipFieldsToGraphicsLayer(GraphicsLayer g)
        {
            if (g == null)
            {
                return;
            }

            // The field names match the Address and Score attributes set by
            // createGraphicsFromAddressCandidates, so the map tip shows those values under
            // localized labels.
            var infoFields = new Collection<FieldInfo>
                                 {
                                     new FieldInfo() {DisplayName = LocalizableStrings.AddressMapTipField, Name = "Address"},
                                     new FieldInfo() {DisplayName = LocalizableStrings.ScoreMapTipField, Name = "Score"}
                                 };
            g.SetValue(LayerExtensions.FieldsProperty, infoFields);
        }

        /// <summary>
        /// Adds the co-ordinate map tip fields to graphics layer.
        /// </summary>
        /// <param name="g">The graphics layer.</param>
        private void addCoordinateMapTipFieldsToGraphicsLayer(GraphicsLayer g)
        {
            if (g == null)
            {
                return;
            }

            var infoFields = new Collection<FieldInfo>
                                 {
                                     new FieldInfo() {DisplayName = LocalizableStrings.Longitude, Name = "Longitude", FieldType = ESRI.ArcGIS.Client.Extensibility.FieldType.Number},
                                     new FieldInfo() {DisplayName = LocalizableStrings.Latitude, Name = "Latitude", FieldType = ESRI.ArcGIS.Client.Extensibility.FieldType.Number}
                                 };
            g.SetValue(LayerExtensions.FieldsProperty, infoFields);
        }

        #region Button Click events

        /// <summary>
        /// Handles the Click event of the btnUpdateLocation control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnUpdateLocation_Click(object sender, RoutedEventArgs e)
        {
            UpdateLocation();
        }
        /// <summary>
        /// Updates the candidate list.
        /// </summary>
        internal void UpdateLocation()
        {
            // Without a configuration or a locator, coordinates are used. Without any mapping, a
            // message is shown. When address inputs have changed, address mapping geocodes and
            // coordinate mapping alone reads coordinates. Unchanged inputs also fall back to
            // coordinates.
            if (this.LocationFieldConfiguration != null && this.LocationFieldConfiguration.LocatorInfo != null)
            {
                if (this.LocationFieldConfiguration.AddressFieldsMapping == null && this.LocationFieldConfiguration.CoordinateFieldsMapping == null)
                {
                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgNeitherAddressNorCoordinateFieldAreMapped);
                    return;
                }
                if (checkIfCurrentAddressFieldsHasChanged())
                {
                    // Reading the inputs already writes them into the list item and sets
                    // lastGeocodedAddress, before the locator is checked.
                    AddressToLocationsParameters parameters = readAddressInputFromFormFields(out lastGeocodedAddress);
                    if (this.LocationFieldConfiguration.AddressFieldsMapping != null)
                    {
                        LocatorInfo locatorInfo = GetLocatorInfo();
                        if (locatorInfo == null)
                        {
                            ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgUnableToFindLocator);
                            return;
                        }

                        if (parameters != null)
                        {
                            Locator locatorTask = new Locator(locatorInfo.Url);
                            // A new locator task is used per request. Results go to
                            // locator_AddressToLocationsCompleted, and any failure only shows an
                            // error dialog.
                            locatorTask.AddressToLocationsCompleted += new EventHandler<AddressToLocationsEventArgs>(locator_AddressToLocationsCompleted);
                            locatorTask.Failed += new EventHandler<ESRI.ArcGIS.Client.Tasks.TaskFailedEventArgs>((o, args) =>
                            {
                                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.ErrorFindingLocation, LocalizableStrings.ErrorCaption, MessageBoxButton.OK);
                            });
                            locatorTask.AddressToLocationsAsync(parameters);
                        }
                        else
                        {
                            ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(Strings.MsgUnableToDetermineLocationParameters);
                        }
                    }
                    else if (this.LocationFieldConfiguration.CoordinateFieldsMapping != null)
                    {
                        updateLocationBasedOnCoordinateFields();
                    }
                }
                else
                {
                    updateLocationBasedOnCoordinateFields();
                }
            }
            else
            {
                updateLocationBasedOnCoordinateFields();
            }
        }

        /// <summary>
        /// Checks if current values of address fields are different from the selected candidate's address.
        /// </summary>
        /// <returns>
        /// <c>true</c> if address fields have changed
        /// </returns>
        private bool checkIfCurrentAddressFieldsHasChanged()
        {
            // Without a list item the address is treated as changed. Otherwise, form elements
            // whose field name is an address mapping value are compared with the saved attribute
            // as strings, with null as empty. Example: a city input reading "Paris" against a
            // saved "Lyon" returns true. Inputs read from a hidden input are skipped.
            if (ListItem == null || ListItem.Attributes == null)
            {
                return true;
            }

            int formUIElementsCount = FormUIElements.Count;
            List<string> updatedFields = new List<string>();
            for (int i = formUIElementsCount - 1; i >= 0; i--)
            {
                FormUIElement element = FormUIElements[i];
                if (element == null)
                {
                    continue;
                }

                string internalFieldName = element.FieldName;
                if (string.IsNullOrEmpty(internalFieldName))
                {
                    continue;
                }

                string clientId = element.ClientID;
                if (!string.IsNullOrEmpty(clientId) && LocationFieldConfiguration.AddressFieldsMapping != null && LocationFieldConfiguration.AddressFieldsMapping.ContainsValue(internalFieldName))
                {
                    bool hasFieldValueChanged = false;
                    if (updatedFields.Contains(internalFieldName))
                    {
                        hasFieldValueChanged = true;
                    }
                    else
                    {
                        updatedFields.Add(internalFieldName);
                    }

                    bool isValueReadFromHiddenInput = false;

                    // The value is read by client ID and element type. The out flag reports
                    // whether it came from a hidden input.
                    object result = WebFormFieldsHelper.ReadAddressInputFromFormField(clientId, element.Type, out isValueReadFromHiddenInput);

                    if (!isValueReadFromHiddenInput)
                    {
                        object memberValue;
                        if (ListItem.Attributes.ContainsKey(internalFieldName))
                        {
                            memberValue = ListItem.Attributes[internalFieldName];
                        }
                        else
                        {
                            memberValue = null;
                        }

                        string newValue = result != null ? result.ToString() : string.Empty;
                        string itemAttributeValue = memberValue != null ? memberValue.ToString() : string.Empty;

                        if (!newValue.Equals(itemAttributeValue))
                        {
                            /* Hack - if the fieldName has been seen before, i.e, if there are more than one external fields mapped to a single internal field,
                             * and if the second field contains a value which is different from the first field, 
                             * and if the processed element's clientId contains DropDownButton, do not return true*/
                            if (hasFieldValueChanged)
                            {
                                // Note: For a single-value address field like count/state, this value may be null. Hence a null-check.
                                if (!string.IsNullOrEmpty(newValue))
                                {
                                    // if the current element is actually a drop-down-fie;d, it has same id as one of the element, it should be exluded from this check.
                                    // Do no re-match, if the dropdown has same value as any of the corresponding texobox control
                                    if (!element.ClientID.EndsWith("_DropDownButton", StringComparison.Ordinal))
                                    {
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Handles the AddressToLocationsCompleted event of the locator control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="ESRI.ArcGIS.Client.Tasks.AddressToLocationsEventArgs"/> instance containing the event data.</param>
        private void locator_AddressToLocationsCompleted(object sender, AddressToLocationsEventArgs args)
        {
            // Null results end silently; an empty list tells the user no location was found.
            if (args.Results == null)
            {
                return;
            }
            if (args.Results.Count < 1)
            {
                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.UnableToFindLocation, LocalizableStrings.UnableToFindLocationCaption, MessageBoxButton.OK);
                return;
            }

            var extendedCandidates = new List<AddressCandidateExtension>();

            foreach (AddressCandidate candidate in args.Results)
            {
                extendedCandidates.Add(new AddressCandidateExtension(candidate));
            }

            // The first result is taken as the best match. Its location is also written to the
            // coordinate fields after the layers are rebuilt.
            AddressCandidate bestMatchCandidate = getBestMatchCandidate(args.Results);

            updateLocationColumValueAndRecreateLayers(extendedCandidates, new AddressCandidateExtension(bestMatchCandidate));
            
            if (bestMatchCandidate != null)
            {
                updateDOMCoordinateFieldsAndListItemFields(bestMatchCandidate.Location);
            }
        }

        /// <summary>
        /// Updates the location column val and recreate layers.
        /// </summary>
        /// <param name="addressCandidates">The address candidates.</param>
        /// <param name="bestCandidate">The best candidate.</param>
        private void updateLocationColumValueAndRecreateLayers(List<AddressCandidateExtension> addressCandidates, AddressCandidateExtension bestCandidate)
        {
            // Order matters. The selection and last address are set, the selected layer is
            // rebuilt, the candidate list is stored, the hidden candidates layer is rebuilt, and
            // the JSON is written last so it holds all of them.
            if (null != LocationFieldConfiguration.WorkflowOptions && LocationFieldConfiguration.WorkflowOptions.AutoStartOnUpdate)
            {
                ColumnValue.HasSelectionBeenMade = true;
            }
            ColumnValue.SelectedCandidate = bestCandidate;
            ColumnValue.LastGeocodedAddress = lastGeocodedAddress;
            var selectedCandidateExtension = new List<AddressCandidateExtension>();
            selectedCandidateExtension.Add(ColumnValue.SelectedCandidate);

            // Each old layer is removed from the map before its replacement is built. The map then
            // keeps only one layer with the selected-candidate ID, which btnFixLocation_Checked
            // looks up.
            Map.Layers.Remove(SelectedCandidateGraphicsLayer);
            SelectedCandidateGraphicsLayer = new GraphicsLayer()
                                                 {
                                                     ID = SelectedCandidateGraphicsLayerId
                                                 };
            addMapTipFieldsToGraphicsLayer(SelectedCandidateGraphicsLayer);
            addAddressCandidatesToGraphicsLayer(selectedCandidateExtension, SelectedCandidateGraphicsLayer);

            ColumnValue.AddressCandidates = addressCandidates;

            Map.Layers.Remove(AvailableCandidatesGraphicsLayer);
            AvailableCandidatesGraphicsLayer = new GraphicsLayer()
                                                   {
                                                       Visible = false
                                                   };
            addMapTipFieldsToGraphicsLayer(AvailableCandidatesGraphicsLayer);
            addAddressCandidatesToGraphicsLayer(addressCandidates, AvailableCandidatesGraphicsLayer);
            NotifyColumnValueChanged();
        }
        
        /// <summary>
        /// Gets the best match candidate, which is the first one returned by the geocoder.
        /// This avoids another round trip before the location can be displayed.
        /// </summary>
        /// <param name="candidates">The candidates.</param>
        /// <returns>The first candidate, or <c>null</c> if there is none.</returns>
        private AddressCandidate getBestMatchCandidate(List<AddressCandidate> candidates)
        {
            if (candidates != null && candidates.Count > 0)
            {
                return candidates[0];
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Handles the commands executed from ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.js.
        /// </summary>
        /// <param name="commandId">The command id.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="sequenceNumber">The sequence number.</param>
        [ScriptableMember]
        public void handleCommand(string commandId, object properties, int sequenceNumber)
        {
            // Called from page script with a command ID. Unknown IDs are ignored.
            switch (commandId)
            {
                case "ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.ToggleFullScreen":
                    // Silverlight allows entering full screen only from a user-initiated event, so
                    // the command shows an overlay whose hyperlink click performs the toggle.
                    // While the overlay exists, repeating the command does nothing.
                    if (overlay == null)
                    {
                        overlay = new Grid()
                        {
                            Background = new SolidColorBrush(Colors.Gray),
                            Opacity = 0.6,
                        };
                        // In edit mode the toolbar is shown only while the plugin is full screen
                        // and hidden otherwise. View mode leaves it unchanged.
                        Application.Current.Host.Content.FullScreenChanged += ((o, args) =>
                        {
                            if (!this.IsEditMode)
                            {
                                return;
                            }

                            bool isFullScreen = Application.Current.Host.Content.IsFullScreen;
                            Toolbar.Visibility = isFullScreen ? Visibility.Visible : Visibility.Collapsed;
                        });
                        overlay.SetValue(Grid.RowProperty, 0);
                        // The overlay covers rows 0 to 3, the same span the map uses when the grid
                        // is collapsed.
                        overlay.SetValue(Grid.RowSpanProperty, 4);

                        var overlayTextButton = new HyperlinkButton()
                        {
                            Content = new TextBlock()
                            {
                                Text = Strings.ClickToGoFullScreen,
                                FontSize = 36,
                                TextWrapping = TextWrapping.Wrap,
                                Foreground =
                                    new SolidColorBrush(Colors.Blue),
                                FontWeight = FontWeights.ExtraBold,
                            },
                            VerticalAlignment = VerticalAlignment.Center,
                            HorizontalAlignment = HorizontalAlignment.Center,
                        };
                        overlay.Children.Add(overlayTextButton);
                        // The click removes the overlay, clears the field so the command can build
                        // a new one, and flips full screen on or off.
                        overlayTextButton.Click += new RoutedEventHandler(((o, e) =>
                        {
                            LayoutRoot.Children.Remove(overlay);
                            overlay = null;
                            Application.Current.Host.Content.IsFullScreen =
                                        !Application.Current.Host.Content.IsFullScreen;
                        }));
                        LayoutRoot.Children.Add(overlay);
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.SelectLocation":
                    // This command toggles between Normal and selecting candidates. While fixing a
                    // location it does nothing.
                    if (this.OperationMode == OperationMode.Normal)
                    {
                        SetOperationMode(OperationMode.SelectingCandidates);
                    }
                    else if (this.OperationMode == OperationMode.SelectingCandidates)
                    {
                        SetOperationMode(OperationMode.Normal);
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.FixLocation":
                    // This event is raised when fix location button is added/checked in the ribbon
                    if (isAutomatedClick)
                    {
                        return;
                    }

                    if (this.OperationMode == OperationMode.Normal)
                    {
                        SetOperationMode(OperationMode.FixingLocation);
                    }
                    else if (this.OperationMode == OperationMode.FixingLocation)
                    {
                        SetOperationMode(OperationMode.Normal);
                    }
                    break;
                // Runs the same update as the toolbar button, either geocoding the address inputs
                // or reading the coordinate fields.
                case "ESRI.ArcGIS.Mapping.SharePoint.LocationField.Commands.UpdateLocation":
                    UpdateLocation();
                    break;
            }
        }

        /// <summary>
        /// Reads the address input from form fields and retrieves corresponding attributes.
        /// Also updates the list item.
        /// </summary>
        /// <param name="address">The re-constructed address value.</param>
        /// <returns>An address table containing fields like street, state, city which are configured to be mapped to source attributes using field mapping, additionally the address fields may also contain trigger information like longitude and latitude.</returns>
        private AddressToLocationsParameters readAddressInputFromFormFields(out string address)
        {
            // For each mapping entry whose key is not "-None-" and whose value is non-empty, the
            // input named by the mapped field is read, falling back to the key. A visible value is
            // saved to the list item and added to the parameters under the key. Example: key
            // "Street", value "StreetField" and input "1 Main" give Address["Street"] = "1 Main".
            address = null;
            if (LocationFieldConfiguration == null || LocationFieldConfiguration.AddressFieldsMapping == null)
            {
                return null;
            }

            StringBuilder addressBuilder = new StringBuilder();
            AddressToLocationsParameters parameters = new AddressToLocationsParameters();
            foreach (KeyValuePair<string, string> kvp in LocationFieldConfiguration.AddressFieldsMapping)
            {
                if (kvp.Key != "-None-" && !string.IsNullOrEmpty(kvp.Value))
                {
                    string addressElement = kvp.Value;

                    bool isValueReadFromHiddenInput;
                    object attributeValue = WebFormFieldsHelper.ReadAddressInputForProperty(addressElement, out isValueReadFromHiddenInput);

                    if (attributeValue == null)
                    {
                        addressElement = kvp.Key;
                        attributeValue = WebFormFieldsHelper.ReadAddressInputForProperty(addressElement, out isValueReadFromHiddenInput);
                    }

                    if (attributeValue != null) // don't update the attribute list if this wasn't mapped on the UI
                    {
                        if (!isValueReadFromHiddenInput)
                        {
                            if (attributeValue != null)
                            {
                                string attributeString = attributeValue.ToString();
                                UpdateListItemAttributes(addressElement, attributeString);
                                parameters.Address.Add(kvp.Key, attributeString);
                                addressBuilder.AppendFormat("{0},", attributeString);
                            }
                        }
                    }
                }
            }

            address = addressBuilder.ToString();
            if (address.Length > 0)
            {
                address = address.Remove(address.Length - 1);
            }

            // The parameters are returned even when no field supplied a value, so UpdateLocation
            // still sends a request.
            return parameters;
        }

        private void registerScriptComponent()
        {
            // The control is exposed only inside the browser and only when the plugin has an ID.
            // That ID becomes the script name through which the page calls handleCommand.
            if (!Application.Current.IsRunningOutOfBrowser
                && !string.IsNullOrEmpty(HtmlPage.Plugin.Id))
            {
                HtmlPage.RegisterScriptableObject(HtmlPage.Plugin.Id, this);
            }
        }

        /// <summary>
        /// Refreshes the map tip.
        /// </summary>
        private void refreshMapTip()
        {
            // Clears the selected layer's map tip; a missing layer is ignored.
            if (SelectedCandidateGraphicsLayer == null)
            {
                return;
            }

            SelectedCandidateGraphicsLayer.MapTip = null;
        }

        /// <summary>
        /// Entering selection mode shows the expand controls, opens the grid and then zooms to all
        /// candidates. The candidates layer is made visible.
        /// </summary>
        private void btnSelectLocation_Checked(object sender, RoutedEventArgs e)
        {
            OperationMode = OperationMode.SelectingCandidates;
            enableDisableButtonBasedOnOperationMode();
            ExpandCollapseButtonGrid.Visibility = Visibility.Visible;

            expandDataGrid(true);

            if (AvailableCandidatesGraphicsLayer != null)
            {
                AvailableCandidatesGraphicsLayer.Visible = true;
            }
            
            // When the current selection matches a candidate exactly, that candidate is selected
            // in the grid and on the map, and the selected layer is hidden. Otherwise the selected
            // layer stays visible with its own graphic selected.
            if (SelectedCandidateGraphicsLayer != null)
            {
                bool isSelectedCandidatesLayerVisible = true;
                if (SelectedCandidateGraphicsLayer.Graphics.Count > 0)
                {
                    // Select the graphic from available candidates layer
                    Graphic g = SelectedCandidateGraphicsLayer.Graphics[0];
                    Graphic graphic =findMatchingCandidateGraphic(g);

                    if (graphic != null)
                    {
                        if (FeatureDataGrid != null)
                        {
                            this.FeatureDataGrid.SelectedItem = graphic;
                        }
                        graphic.Select();
                        isSelectedCandidatesLayerVisible = false;
                    }
                    else
                    {
                        isSelectedCandidatesLayerVisible = true;
                        g.Select();
                    }
                }
                SelectedCandidateGraphicsLayer.Visible = isSelectedCandidatesLayerVisible;
            }
        }

        /// <summary>
        /// Finds the corresponding candidate graphic that matches input graphic.
        /// </summary>
        /// <param name="graphic">The graphic to search for.</param>
        /// <returns>The matching graphic, else <c>null</c></returns>
        private Graphic findMatchingCandidateGraphic(Graphic graphic)
        {
            // Only points match, by exact X and Y equality in whatever reference each layer holds.
            // Example: (10.5, 20.25) matches only a candidate at exactly (10.5, 20.25). No match,
            // or no candidates layer, returns null.
            if (graphic == null || graphic.Geometry == null)
            {
                return null;
            }

            MapPoint p = graphic.Geometry as MapPoint;
            if (p == null)
            {
                return null;
            }

            if (AvailableCandidatesGraphicsLayer == null)
            {
                return null;
            }

            foreach (Graphic candidateGraphic in AvailableCandidatesGraphicsLayer.Graphics)
            {
                if (candidateGraphic == null || candidateGraphic.Geometry == null)
                {
                    continue;
                }
                MapPoint cp = candidateGraphic.Geometry as MapPoint;
                if (cp != null)
                {
                    if (cp.X == p.X && cp.Y == p.Y)
                    {
                        return candidateGraphic;
                    }
                }
            }

            return null;
        }

        private void btnSelectLocation_UnChecked(object sender, RoutedEventArgs e)
        {
            // On leaving selection mode a grid selection is applied after confirmation, or at once
            // in the test harness. Cancelling still clears the selections and collapses the grid.
            OperationMode = OperationMode.Normal;
            enableDisableButtonBasedOnOperationMode();
            ExpandCollapseButtonGrid.Visibility = Visibility.Collapsed;
            if (FeatureDataGrid.SelectedGraphics != null && FeatureDataGrid.SelectedGraphics.Count > 0)
            {
                var selectedGraphic = FeatureDataGrid.SelectedGraphics[0];
                if (IsRunningInsideTestHarness)
                {
                    SelectionUnchecked(selectedGraphic);
                    UnselectGraphicsAndCollapseGrid();
                    return;
                }
                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.ConfirmSelection, LocalizableStrings.ConfirmSelectionCaption, MessageBoxButton.OKCancel,
                                                    new ESRI.ArcGIS.Mapping.Controls.MessageBoxClosedEventHandler((obj, args1) =>
                                                                                                                       {
                                                                                                                           if (args1.Result == MessageBoxResult.OK)
                                                                                                                           {
                                                                                                                               SelectionUnchecked(selectedGraphic);  
                                                                                                                           }

                                                                                                                           UnselectGraphicsAndCollapseGrid();
                                                                                                                       }));
            }
            else
            {
                UnselectGraphicsAndCollapseGrid();
            }
        }

        /// <summary>
        /// The copy keeps geometry, map tip, selection state, symbol and attributes. Later changes
        /// to the selected candidate's graphic then do not alter the graphic shown in the
        /// candidates grid.
        /// </summary>
        private void SelectionUnchecked(Graphic selectedGraphic)
        {
            // Create a new graphic and update its attributes so that mutiple graphics aren't updated when an attribute is modified
            Graphic newGB = new Graphic() { Geometry = selectedGraphic.Geometry, MapTip = selectedGraphic.MapTip, Selected = selectedGraphic.Selected, Symbol = selectedGraphic.Symbol };
            if (selectedGraphic.Attributes != null)
            {
                foreach (KeyValuePair<string, object> kvp in selectedGraphic.Attributes)
                {
                    newGB.Attributes.Add(kvp.Key, kvp.Value);
                }
            }
            setSelectedGraphicAsSelectedCandidate(newGB);

            // The user is asked to close the associated task only when that task is incomplete and
            // its item ID is zero or more. OK writes "true" to the close-task hidden field.
            if (!this.IsAssociatedTaskItemComplete && this.ColumnValue.AssociatedTaskListItemId >= 0) // Request to close the associated task
            {
                ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(LocalizableStrings.CloseAssociatedTask, LocalizableStrings.CloseAssociatedTaskCaption, MessageBoxButton.OKCancel,
                                                    new ESRI.ArcGIS.Mapping.Controls.MessageBoxClosedEventHandler((obj, args1) =>
                                                    {
                                                        if (args1.Result == MessageBoxResult.OK)
                                                        {
                                                            setValueInHiddentInputElement(CloseAssociatedTaskHiddenFieldClientId, "true");
                                                        }
                                                    }));
            }
        }

        /// <summary>
        /// Unselects the graphics and collapses the grid.
        /// </summary>
        private void UnselectGraphicsAndCollapseGrid()
        {
            // The candidates layer is hidden and the selected layer shown again, both without
            // selection, before the grid collapses.
            if (AvailableCandidatesGraphicsLayer != null)
            {
                unSelectAllGraphicsInLayer(AvailableCandidatesGraphicsLayer);
                AvailableCandidatesGraphicsLayer.Visible = false;
            }

            if (SelectedCandidateGraphicsLayer != null)
            {
                SelectedCandidateGraphicsLayer.Visible = true;
                unSelectAllGraphicsInLayer(SelectedCandidateGraphicsLayer);
            }
            collapseDataGrid();
        }

        /// <summary>
        /// Sets the operation mode.
        /// </summary>
        /// <param name="operationMode">The operation mode.</param>
        public void SetOperationMode(OperationMode operationMode)
        {
            // Setting IsChecked fires the buttons' checked and unchecked handlers, which attach or
            // remove the mode behaviour and set OperationMode again. Both buttons are set, so
            // entering one mode unchecks the other.
            this.OperationMode = operationMode;
            this.btnSelectLocation.IsChecked = (OperationMode == OperationMode.SelectingCandidates);
            this.btnFixLocation.IsChecked = (OperationMode == OperationMode.FixingLocation);
        }

        /// <summary>
        /// Enable or disable the ribbon buttons based on OperationMode.
        /// </summary>
        private void enableDisableButtonBasedOnOperationMode()
        {
            // For shapefile scenario
            // Since we are not supporting shape candidates, it would be bad experience if we don't disable their buttons
            if (LocationFieldConfiguration.ShapeFieldMapping != null)
            {
                // With a shape mapping, only Fix Location is enabled, whatever the current mode.
                this.enableDisableButton("CanSelectLocation", false);
                this.enableDisableButton("CanFixLocation", true);
                this.enableDisableButton("CanUpdateLocation", false);
            }
            else
            {
                // Normal enables fix and update, and enables select only when candidates exist.
                // Selecting disables fix and update and leaves select as it was. Fixing disables
                // update, and disables select only when candidates exist.
                switch (OperationMode)
                {
                    case OperationMode.Normal:
                        this.enableDisableButton("CanFixLocation", true);
                        // In insert and view mode, hide/disable the select location button 
                        // [because there won't be any candidates to show, unless update location is clicked]
                        if (ColumnValue != null && ColumnValue.AddressCandidates != null)
                        {
                            this.enableDisableButton("CanSelectLocation", true);
                        }
                        this.enableDisableButton("CanUpdateLocation", true);
                        break;
                    case OperationMode.SelectingCandidates:
                        this.enableDisableButton("CanFixLocation", false);
                        this.enableDisableButton("CanUpdateLocation", false);
                        break;
                    case OperationMode.FixingLocation:
                        // In insert and view mode, hide/disable the select location button 
                        // [because there won't be any candidates to show, unless update location is clicked]
                        if (ColumnValue != null && ColumnValue.AddressCandidates != null)
                        {
                            this.enableDisableButton("CanSelectLocation", false);
                        }
                        this.enableDisableButton("CanUpdateLocation", false);
                        break;
                }
                
            }
            // Base map and full-screen buttons are always enabled, then the ribbon is redrawn so
            // the new states show.
            this.enableDisableButton("CanChangeBaseMap", true);
            this.enableDisableButton("CanToggleFullScreen", true);
            refreshRibbon();
        }

        /// <summary>
        /// Enables or disables a command button hosted on the ribbon only if the client ui framework is available.
        /// </summary>
        /// <param name="propertyName">Name of the control button property.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        private void enableDisableButton(string propertyName, bool isEnabled)
        {
            // The flag is set as a property on the page's script object. Without that object
            // nothing happens, and script errors are logged instead of thrown.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            var buttonControl = getLocationOnMapCustomFieldScriptObject();
            if (buttonControl == null)
            {
                return;
            }

            try
            {
                buttonControl.SetProperty(propertyName, isEnabled);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Refreshes the ribbon.
        /// </summary>
        private void refreshRibbon()
        {
            var jsonValue = getLocationOnMapCustomFieldScriptObject();
            if (jsonValue == null)
            {
                return;
            }

            try
            {
                // Asks the page script to redraw the ribbon's contextual group; script errors are
                // logged.
                jsonValue.Invoke("RefreshContextualGroupOnRibbon");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Gets the script object of the location on map custom field.
        /// </summary>
        /// <returns>The script object, or <c>null</c> if it is not available.</returns>
        private ScriptObject getLocationOnMapCustomFieldScriptObject()
        {
            // Walks the script path ESRI.ArcGIS.Mapping.SharePoint.LocationOnMapCustomField on the
            // window one name at a time, returning null at the first missing step, or at once out
            // of the browser.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                return null;
            }

            ScriptObject windowObject = HtmlPage.Window.GetProperty("ESRI") as ScriptObject;
            if (windowObject == null) { return null; }

            windowObject = windowObject.GetProperty("ArcGIS") as ScriptObject;
            if (windowObject == null) { return null; }

            windowObject = windowObject.GetProperty("Mapping") as ScriptObject;
            if (windowObject == null) { return null; }

            windowObject = windowObject.GetProperty("SharePoint") as ScriptObject;
            if (windowObject == null) { return null; }

            windowObject = windowObject.GetProperty("LocationOnMapCustomField") as ScriptObject;
            if (windowObject == null) { return null; }

            return windowObject;
        }

        /// <summary>
        /// Raises the <see cref="ColumnValueChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnColumnValueChanged(EventArgs args)
        {
            // Raised by NotifyColumnValueChanged after the hidden field has been updated.
            if (ColumnValueChanged != null)
            {
                ColumnValueChanged(this, args);
            }
        }

        /// <summary>
        /// Raises the <see cref="ControlInitializeComplete" /> event.
        /// </summary>
        protected void OnControlInitializeComplete(EventArgs args)
        {
            // Raised from Layers_LayersInitialized when the map has more than two layers.
            if (ControlInitializeComplete != null)
            {
                ControlInitializeComplete(this, args);
            }
        }
        #endregion

        private delegate void PostProjectEventDelegate(Graphic singleGraphic);
    }
}
