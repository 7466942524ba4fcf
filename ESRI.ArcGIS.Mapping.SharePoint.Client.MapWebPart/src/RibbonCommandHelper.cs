/*
 * Connects the SharePoint ribbon to the map view. handleCommand takes a ribbon command id and a
 * script object of arguments. It either passes the id to a registered ICommand or runs the
 * matching switch case against the View's map and selected layer. Query ids write current state,
 * such as "On" or "Value", back into that same object so the ribbon can show it.
 * GetExecutableCommands builds the id-to-command table once, registers real commands together with
 * their saved extension configuration, and returns the ids whose CanExecute is true. RefreshRibbon
 * sends that list as JSON to the web part's page component and runs after layer changes, selection
 * changes and CanExecuteChanged events.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Toolkit.DataSources;
    using ESRI.ArcGIS.Mapping.Controls;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.GP;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
    using MapWebPartStartupOptions = ESRI.ArcGIS.Mapping.SharePoint.Core.MapWebPartStartupOptions;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Browser;
    using ExceptionEventArgs = ESRI.ArcGIS.Mapping.Core.ExceptionEventArgs;
    using Logger = ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Logger;

    /// <summary>
    /// Each instance serves one View and one web part for its whole life. The constructor also
    /// publishes the instance through the static Instance property.
    /// </summary>
    internal class RibbonCommandHelper
    {
        /// <summary>
        /// Suffix that handleExtensionCommand treats as a state query: for such ids it writes the
        /// toggle state into "On" instead of executing the command.
        /// </summary>
        private const string QueryCommandSuffix = ".QueryCommand";
        /// <summary>
        /// Suffix of the configure ids built for configurable extensions in edit mode; ControlId
        /// "X" gives "X.Configure.Command". handleExtensionCommand opens the configuration UI for
        /// these ids, and SaveExtensionsConfigData skips them so the configuration is saved only
        /// under the main id.
        /// </summary>
        internal const string ConfigureCommandSuffix = ".Configure.Command";
        /// <summary>
        /// Compared in ChangeRenderer with the renderer type sent by the ribbon to choose how a
        /// default attribute field is picked. The same type string is passed on to
        /// LayerRendererHelper and to the page.
        /// </summary>
        private const string ClassBreaksRendererType = "ClassBreaksRenderer";
        private const string UniqueValueRendererType = "UniqueValueRenderer";
        /// <summary>
        /// Used by createCommandForExtension to split CommandValueId. "Type=Ns.Cmd;Assembly=Lib"
        /// splits at ';' into "Ns.Cmd" and "Lib" once the two prefixes below are removed.
        /// </summary>
        private const char STRING_SEPARATOR = ';';
        private const string TYPE_NAME_SEPARATOR = "Type=";
        private const string ASSEMBLY_NAME_SEPARATOR = "Assembly=";

        /// <summary>
        /// Map view whose Map, SelectedLayer and panels every command acts on. handleCommand
        /// returns null without doing anything when it is null.
        /// </summary>
        private View View { get; set; }

        /// <summary>
        /// Id under which the SharePoint ribbon page manager knows this web part's page component;
        /// when it is empty, no script calls are made.
        /// </summary>
        private string WebPartComponentId { get; set; }

        /// <summary>
        /// Source and target of saved extension configuration. When it is null, initializeCommand
        /// registers nothing and SaveExtensionsConfigData does nothing.
        /// </summary>
        private ExtensionsDataManager ExtensionsDataManager { get; set; }

        /// <summary>
        /// Extension commands declared for the ribbon. getRibbonCommands turns each one into a live
        /// command by matching its type against View.ExtensionCommands.
        /// </summary>
        private IEnumerable<ExtensionCommand> ExtensionCommands { get; set; }

        /// <summary>
        /// Ribbon ids of containers such as tabs and groups; getRibbonCommands maps each one to the
        /// shared global rule.
        /// </summary>
        private IEnumerable<string> ContainerCommands { get; set; }

        /// <summary>
        /// Read only when the command table is first built. In edit mode the print configure ids
        /// are added, and configurable extensions get separate configure and main ids.
        /// </summary>
        private bool IsEditMode { get; set; }

        /// <summary>
        /// This and the following hidden-field ids, ribbon configuration, startup options,
        /// behaviors, allowed controls, URLs and server version are only passed on to the tool,
        /// ribbon, behavior and theme commands created in getRibbonCommands.
        /// </summary>
        private string ExtensionBehaviorsHiddenFieldClientId { get; set; }

        private MapWebPartStartupOptions MapWebPartStartupOptions { get; set; }

        private RibbonConfiguration RibbonConfiguration { get; set; }

        private string RibbonConfigurationHiddenFieldClientId { get; set; }

        private string RibbonXmlHiddenFieldClientId { get; set; }

        private ObservableCollection<ExtensionBehavior> ExtensionBehaviors { get; set; }

        private List<RibbonControl> AllowedControls { get; set; }

        private string RootSiteUrl { get; set; }

        private string SiteUrl { get; set; }

        private string WebAppUrl { get; set; }

        private string SharePointServerVersion { get; set; }

        /// <summary>
        /// Set by each constructor call, so it refers to the most recently created helper.
        /// </summary>
        internal static RibbonCommandHelper Instance { get; private set; }

        /// <summary>
        /// Created with the helper and shared by the switch cases and the command table, so the
        /// same instance both executes and decides the enabled state of its ribbon id.
        /// </summary>
        private SelectByDrawCommand selectByDrawCommand = new SelectByDrawCommand();
        private ZoomToSelectionCommand zoomToSelectionCommand = new ZoomToSelectionCommand();
        private ClearSelectionCommand clearSelectionCommand = new ClearSelectionCommand();
        private AddGeoRssFeedCommand addGeoRssFeedCommand = new AddGeoRssFeedCommand();
        private PrintCommand printCommand = new PrintCommand();
        private CheckIfLayerSupportsPopUpsCommand checkIfLayerSupportsPopUpsCommand = new CheckIfLayerSupportsPopUpsCommand();
        /// <summary>
        /// Created on first use. serviceDetailsCommand and findNearbyCommand are also created when
        /// the command table is built, and configureLayerRendererCommand is created by the
        /// ColorSchemeOptions case.
        /// </summary>
        private ToggleBackstageCommand toggleBackstageCommand = null;
        /// <summary>
        /// Exists only after the first ColorSchemeOptions command. The other renderer cases notify
        /// it only when it exists.
        /// </summary>
        private ConfigureLayerRendererCommand configureLayerRendererCommand = null;
        private FindNearbyCommand findNearbyCommand = null;
        private ServiceDetailsCommand serviceDetailsCommand = null;

        /// <summary>
        /// Panel toggles, each created on its first ribbon call and reused after that, so repeated
        /// clicks toggle the same instance.
        /// </summary>
        private ToggleMapContentsCommand showMapContentsCommand = null;
        private ToggleSearchCommand showSearchCommand = null;
        private ToggleAddContentCommand showAddContentFromServerCommand = null;
        private ToggleEditCommand showEditorWidgetCommand = null;

        /// <summary>
        /// Selection count of the selected graphics layer as of the last layer or selection change.
        /// OnSelectionChanged compares against it to find when the count crosses zero.
        /// </summary>
        private int m_currentLayerSelectedGraphicsCount;

        /// <summary>
        /// Only stores the arguments and builds no commands. The command table is built lazily, the
        /// first time GetExecutableCommands reads RibbonCommands.
        /// </summary>
        public RibbonCommandHelper(View view, string webPartComponentId, ExtensionsDataManager extensionsDataManager,
                                   IEnumerable<ExtensionCommand> extensionCommands, IEnumerable<string> containerCommands,
                                   bool isEditMode, string extensionBehaviorsHiddenFieldClientId,
                                   MapWebPartStartupOptions mapWebPartStartupOptions, RibbonConfiguration ribbonConfiguration,
                                   string ribbonConfigurationHiddenFieldClientId, string ribbonXmlHiddenFieldClientId,
                                   ObservableCollection<ExtensionBehavior> extensionBehaviors, List<RibbonControl> allowedControls,
                                   string webAppUrl, string rootSiteUrl, string siteUrl, string sharePointServerVersion)
        {
            View = view;
            WebPartComponentId = webPartComponentId;
            ExtensionsDataManager = extensionsDataManager;
            ExtensionCommands = extensionCommands;
            ContainerCommands = containerCommands;
            IsEditMode = isEditMode;
            ExtensionBehaviorsHiddenFieldClientId = extensionBehaviorsHiddenFieldClientId;
            MapWebPartStartupOptions = mapWebPartStartupOptions;
            RibbonConfiguration = ribbonConfiguration;
            RibbonConfigurationHiddenFieldClientId = ribbonConfigurationHiddenFieldClientId;
            RibbonXmlHiddenFieldClientId = ribbonXmlHiddenFieldClientId;
            ExtensionBehaviors = extensionBehaviors;
            AllowedControls = allowedControls;
            RootSiteUrl = rootSiteUrl;
            SiteUrl = siteUrl;
            WebAppUrl = webAppUrl;
            SharePointServerVersion = sharePointServerVersion;
            Instance = this;
        }

        /// <summary>
        /// Lazily creates the backstage toggle and then reuses it.
        /// </summary>
        private ToggleBackstageCommand ToggleBackstageCommand
        {
            get
            {
                toggleBackstageCommand = toggleBackstageCommand ?? new ToggleBackstageCommand();
                return toggleBackstageCommand;
            }
        }

        /// <summary>
        /// Dispatches one ribbon command. properties is the ribbon's argument object, and query ids
        /// write their state back into it. Every path returns null except PollForUpdatesSpinner
        /// when the page reports no interval type, which returns 0. sequenceNumber is not read;
        /// parser supplies the print configuration defaults.
        /// </summary>
        public object handleCommand(string commandId, object properties, int sequenceNumber, StartupArgumentParser parser)
        {
            if (View == null || string.IsNullOrEmpty(commandId))
            {
                return null;
            }
            // args is null when properties is not a ScriptObject. ChangeBaseMap,
            // ChangeLayerTransparency, ChangeFieldName and ChangeHeatMapIntensity return early in
            // that case.
            ScriptObject args = properties as ScriptObject;
            // Scratch variables shared by several cases, because all switch sections share one
            // declaration space.
            GraphicsLayer graphicsLayer = null;
            object value = null;
            bool isOn = false;
            double interval = 0;
            string property = null;
            ICommand customCommand = null;
            // Registered commands take priority over the switch. Once GetExecutableCommands has
            // registered a non-generic command under an id (this needs an ExtensionsDataManager),
            // that id goes to handleExtensionCommand and its case below is not reached. For
            // example, ClearSelection maps to clearSelectionCommand, so after registration the
            // case that also refreshes the ribbon is bypassed.
            if (InitializedCommands.TryGetValue(commandId, out customCommand))
            {
                handleExtensionCommand(commandId, args, customCommand);
                return null;
            }

            switch (commandId)
            {
                // Argument 0 is the base map name and argument 1 its URL. Both must be non-empty,
                // and one configured base map must match both, otherwise nothing changes.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeBaseMap":
                    if (args == null)
                    {
                        return null;
                    }
                    string baseMapName = args.GetProperty(0) as string;
                    if (string.IsNullOrEmpty(baseMapName))
                    {
                        return null;
                    }
                    string baseMapUrl = args.GetProperty(1) as string;
                    if (string.IsNullOrEmpty(baseMapUrl))
                    {
                        return null;
                    }
                    // Without a configured base map list there is nothing to match against.
                    if (View.ConfigurationStore == null || View.ConfigurationStore.BaseMaps == null)
                    {
                        return null;
                    }
                    BaseMapInfo b = View.ConfigurationStore.BaseMaps.FirstOrDefault(new System.Func<BaseMapInfo, bool>((ESRI.ArcGIS.Mapping.Core.BaseMapInfo baseMap) =>
                    {
                        return baseMap.Name == baseMapName && baseMap.Url == baseMapUrl;
                    }));
                    if (b != null)
                    {
                        View.ChangeBaseMap(b);
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ShowServer":
                    showAddContentFromServerCommand = showAddContentFromServerCommand ?? new ToggleAddContentCommand();
                    showAddContentFromServerCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ShowSearch":
                    showSearchCommand = showSearchCommand ?? new ToggleSearchCommand();
                    showSearchCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapContents":
                    showMapContentsCommand = showMapContentsCommand ?? new ToggleMapContentsCommand();
                    showMapContentsCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.Editing":
                    showEditorWidgetCommand = showEditorWidgetCommand ?? new ToggleEditCommand();
                    showEditorWidgetCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AddFeed":
                    addGeoRssFeedCommand.Execute(null);
                    break;
                // The "On" property is converted to text and parsed with bool.TryParse, which
                // accepts "true" or "false" in any case; any other value leaves SnapToLevels
                // unchanged.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToggleSnapToMapLevels":
                    if (View == null || View.Map == null)
                    {
                        return null;
                    }
                    bool isChecked = false;
                    if (!bool.TryParse(args.GetProperty("On").ToString(), out isChecked))
                    {
                        break;
                    }
                    View.Map.SnapToLevels = isChecked;
                    break;
                // Query form: copies the map's current SnapToLevels into "On" so the ribbon toggle
                // shows it.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ToggleSnapToMapLevels":
                    if (View == null || View.Map == null)
                    {
                        return null;
                    }
                    args.SetProperty("On", View.Map.SnapToLevels);
                    break;
                // Uses the parser's saved print configuration when there is one. Otherwise it
                // builds a default from the parser's layout file URL and title with a 650 by 650
                // print size, then prints.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand":
                    printCommand.LoadConfiguration(parser.PrintConfiguration ??
                        string.Format(@"<PrintConfiguration xmlns:i=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""http://schemas.datacontract.org/2004/07/ESRI.ArcGIS.Mapping.Controls"">
  <Description i:nil=""true"" />
  <Layout>{0}</Layout>
  <PrintHeight>650</PrintHeight>
  <PrintWidth>650</PrintWidth>
  <Title>{1}</Title>
</PrintConfiguration>", parser.PrintLayoutFileUrl, parser.Title));
                    printCommand.Execute(null);
                    break;
                // Loads the configuration the same way as PrintCommand but opens the print
                // configuration UI instead of printing. This id is in the command table only in
                // edit mode.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand.Configure.Command":
                    printCommand.LoadConfiguration(parser.PrintConfiguration ??
                        string.Format(@"<PrintConfiguration xmlns:i=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""http://schemas.datacontract.org/2004/07/ESRI.ArcGIS.Mapping.Controls"">
  <Description i:nil=""true"" />
  <Layout>{0}</Layout>
  <PrintHeight>650</PrintHeight>
  <PrintWidth>650</PrintWidth>
  <Title>{1}</Title>
</PrintConfiguration>", parser.PrintLayoutFileUrl, parser.Title));
                    printCommand.Configure();
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToggleBackStageControlCommand":
                    // Passes true as the parameter; ToggleBackstageCommand creates the command on
                    // first use.
                    ToggleBackstageCommand.Execute(true);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SignInToAGSOLCommand":
                    // One ribbon button toggles the online session: it signs out when a user is
                    // signed in and starts sign-in otherwise.
                    if (Miroren.Five20Environment.ArcGISOnline.User.IsSignedIn)
                    {
                        SignOutFromAGSOLCommand sigoutCommand = new SignOutFromAGSOLCommand();
                        sigoutCommand.Execute(null);
                    }
                    else
                    {
                        SignInToAGSOLCommand signinCommand = new SignInToAGSOLCommand();
                        signinCommand.Execute(null);
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RemoveLayer":
                    DeleteLayerCommand deleteLayerCommand = new DeleteLayerCommand();
                    deleteLayerCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeLayerTransparency":
                    // The slider value arrives as argument 0 and is applied only when it is a
                    // boxed double; values of other types are ignored.
                    if (View.SelectedLayer == null || args == null)
                    {
                        return null;
                    }
                    if (!(args.GetProperty(0) is double))
                    {
                        break;
                    }
                    View.SelectedLayer.Opacity = (double)args.GetProperty(0);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RefreshLayer":
                    RefreshLayerCommand refreshCommand = new RefreshLayerCommand();
                    // Subscribing before Execute means a completion raised during Execute is not
                    // missed. After the refresh, the attribute table of a SharePoint list layer is
                    // reloaded. When that table filters by map extent, the reload is queued on the
                    // root visual's dispatcher instead of running at once.
                    refreshCommand.Completed += (o, e) =>
                                                {
                                                    if (View.SelectedLayer is SharePointListGraphicsLayer && View.AttributeDisplay != null)
                                                    {
                                                        if (View.AttributeDisplay.FilterFeaturesByMapExtent)
                                                        {
                                                            System.Windows.Application.Current.RootVisual.Dispatcher.BeginInvoke((Action)(() =>
                                                            {
                                                                View.AttributeDisplay.Refresh();
                                                            }));
                                                        }
                                                        else
                                                        {
                                                            View.AttributeDisplay.Refresh();
                                                        }
                                                    }
                                                };
                    refreshCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RenameLayer":
                    // Does nothing unless the map contents panel exposes its rename command; that
                    // panel carries out the rename.
                    if (View == null || View.MapContents == null || View.MapContents.EnableRenameSelectedLayerCommand == null)
                    {
                        break;
                    }
                    View.MapContents.EnableRenameSelectedLayerCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.BringLayerForward":
                    MoveLayerDownCommand moveDownCommand = new MoveLayerDownCommand();
                    moveDownCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SendLayerBackward":
                    MoveLayerUpCommand moveUpCommand = new MoveLayerUpCommand();
                    moveUpCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ShowAttributesDisplay":
                    ToggleTableCommand toggleTableCommand = new ToggleTableCommand();
                    toggleTableCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FilterLayer":
                    FilterLayerCommand filterLayerCommand = new FilterLayerCommand();
                    filterLayerCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ServiceDetails":
                    serviceDetailsCommand = serviceDetailsCommand ?? new ServiceDetailsCommand();
                    serviceDetailsCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ZoomToAll":
                    GoToLayerCommand zoomToAllCommand = new GoToLayerCommand();
                    zoomToAllCommand.Execute(null);
                    break;
                // Argument 0 names the field and must be non-empty; argument 1 is the new display
                // name and may be empty. The field is found in the layer's Fields collection by a
                // case-sensitive string.Compare on Name. Only DisplayName changes, and the layer's
                // map tip is then flagged dirty.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeFieldName":
                    if (View.SelectedLayer == null || args == null)
                    {
                        return null;
                    }
                    string fieldName = args.GetProperty(0) as string;
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        return null;
                    }
                    string newFieldName = args.GetProperty(1) as string;
                    if (newFieldName == null)
                    {
                        return null;
                    }
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    Collection<FieldInfo> fields = graphicsLayer.GetValue(LayerExtensions.FieldsProperty) as Collection<FieldInfo>;
                    if (fields == null)
                    {
                        break;
                    }
                    FieldInfo field = fields.FirstOrDefault(f => string.Compare(f.Name, fieldName) == 0);
                    if (field == null)
                    {
                        break;
                    }
                    field.DisplayName = newFieldName;
                    graphicsLayer.SetIsMapTipDirty(true);
                    break;
                // Finds the field the same way as ChangeFieldName. Argument 1 is unboxed straight
                // to bool with no parsing, unlike the text-parsed flags in the pop-up cases below.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeFieldMapTipVisibility":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    fieldName = args.GetProperty(0) as string;
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        return null;
                    }
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    fields = graphicsLayer.GetValue(LayerExtensions.FieldsProperty) as Collection<FieldInfo>;
                    if (fields == null)
                    {
                        break;
                    }
                    field = fields.FirstOrDefault(f => string.Compare(f.Name, fieldName) == 0);
                    if (field == null)
                    {
                        break;
                    }
                    field.VisibleOnMapTip = (bool)args.GetProperty(1);
                    graphicsLayer.SetIsMapTipDirty(true);
                    break;
                // Finds the field the same way again. This flag concerns only the attribute
                // display, so the map tip is not flagged dirty here.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeAttributeDisplayVisibility":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    fieldName = args.GetProperty(0) as string;
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        return null;
                    }
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    fields = graphicsLayer.GetValue(LayerExtensions.FieldsProperty) as Collection<FieldInfo>;
                    if (fields == null)
                    {
                        break;
                    }
                    field = fields.FirstOrDefault(f => string.Compare(f.Name, fieldName) == 0);
                    if (field == null)
                    {
                        break;
                    }
                    field.VisibleInAttributeDisplay = (bool)args.GetProperty(1);
                    break;
                // Sets the display field by name without checking it against the Fields
                // collection, then flags the map tip dirty.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeDisplayField":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    fieldName = args.GetProperty(0) as string;
                    if (string.IsNullOrEmpty(fieldName))
                    {
                        return null;
                    }
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    graphicsLayer.SetDisplayField(fieldName);
                    graphicsLayer.SetIsMapTipDirty(true);
                    break;
                // Argument 0 is text such as "true"; an empty or non-boolean value leaves the
                // setting unchanged.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangePopUpsOnClick":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    property = args.GetProperty(0) as string;
                    bool usePopupsOnClick;
                    if (string.IsNullOrEmpty(property) || !bool.TryParse(property, out usePopupsOnClick))
                    {
                        break;
                    }
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    graphicsLayer.SetPopUpsOnClick(usePopupsOnClick);
                    graphicsLayer.SetIsMapTipDirty(true);
                    break;
                // The web map pop-up flag is set on any selected layer; only graphics layers also
                // get their map tip flagged dirty.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeFromWebMap":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    property = args.GetProperty(0) as string;
                    bool isUsePopupFromWebMap;
                    if (string.IsNullOrEmpty(property) || !bool.TryParse(property, out isUsePopupFromWebMap))
                    {
                        break;
                    }
                    View.SelectedLayer.SetUsePopupFromWebMap(isUsePopupFromWebMap);
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    graphicsLayer.SetIsMapTipDirty(true);
                    break;
                // Follows the same pattern as ChangeFromWebMap for the pop-up enabled flag.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeIsPopupEnabled":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    property = args.GetProperty(0) as string;
                    bool newIsPopupEnabled;
                    if (string.IsNullOrEmpty(property) || !bool.TryParse(property, out newIsPopupEnabled))
                    {
                        break;
                    }
                    View.SelectedLayer.SetIsPopupEnabled(newIsPopupEnabled);
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    graphicsLayer.SetIsMapTipDirty(true);
                    break;
                // Argument 0 is JSON for a collection of LayerInformation. An empty or whitespace
                // value sets the layer infos to null.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeLayerInfos":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    string layerInfosValue = args.GetProperty(0) as string;
                    Collection<LayerInformation> newLayerInfos = null;
                    if (!string.IsNullOrWhiteSpace(layerInfosValue))
                    {
                        newLayerInfos = ESRI.ArcGIS.Mapping.Core.JsonSerializer.Deserialize<Collection<LayerInformation>>(layerInfosValue);
                    }
                    View.SelectedLayer.SetLayerInfos(newLayerInfos);
                    break;
                // Argument 0 is a JSON array of integer layer ids, for example "[0,2]". An empty
                // or whitespace value sets null.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeIdentifyLayerIds":
                    if (View.SelectedLayer == null)
                    {
                        return null;
                    }
                    string identifyLayerIds = args.GetProperty(0) as string;
                    Collection<int> newIdentifyLayerIds = null;
                    if (!string.IsNullOrWhiteSpace(identifyLayerIds))
                    {
                        newIdentifyLayerIds = ESRI.ArcGIS.Mapping.Core.JsonSerializer.Deserialize<Collection<int>>(identifyLayerIds);
                    }
                    View.SelectedLayer.SetIdentifyLayerIds(newIdentifyLayerIds);
                    break;
                // The size and border-width steps act only on graphics layers. The table enables
                // them through the CanChangeMarkerSymbol and CanChangeBorderWidth rules.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.IncreaseSymbolSize":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    LayerSymbologyHelper.IncreaseDefaultSymbolSize(graphicsLayer);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.DecreaseSymbolSize":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    LayerSymbologyHelper.DecreaseDefaultSymbolSize(graphicsLayer);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.IncreaseSymbolBorderWidth":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    LayerSymbologyHelper.IncreaseDefaultSymbolBorderWidth(graphicsLayer);
                    // After each border or fill change, LayerSymbologyHelper replaces the default
                    // simple marker symbol with a clone.
                    LayerSymbologyHelper.ReplaceDefaultFsSimpleMarkerSymbolWithClone(graphicsLayer);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.DecreaseSymbolBorderWidth":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    LayerSymbologyHelper.DecreaseDefaultSymbolBorderWidth(graphicsLayer);
                    LayerSymbologyHelper.ReplaceDefaultFsSimpleMarkerSymbolWithClone(graphicsLayer);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SymbolBorderColor":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    // Argument 0 is a hex color string, converted by Utils.FromHex.
                    Color color = Utils.FromHex(args.GetProperty(0) as string);
                    LayerSymbologyHelper.ChangeDefaultSymbolBorderColor(graphicsLayer, color);
                    LayerSymbologyHelper.ReplaceDefaultFsSimpleMarkerSymbolWithClone(graphicsLayer);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SymbolFillColor":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    color = Utils.FromHex(args.GetProperty(0) as string);
                    LayerSymbologyHelper.ChangeDefaultSymbolFillColor(graphicsLayer, color);
                    LayerSymbologyHelper.ReplaceDefaultFsSimpleMarkerSymbolWithClone(graphicsLayer);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.Symbol":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        break;
                    }
                    // Argument 0 is passed as text to the helper, which changes the symbol of the
                    // default renderer. Unlike the size and color cases, this case then recomputes
                    // the executable command list.
                    LayerSymbologyHelper.ChangeSymbolOnDefaultRenderer(graphicsLayer, args.GetProperty(0) as string);
                    RefreshRibbon();
                    break;
                #region Renderer Commands
                // The renderer type comes from the ribbon's "CommandValueId". The attribute field
                // is kept from a current class breaks or unique value renderer; otherwise a
                // default is picked. So switching to any other renderer type on a layer without
                // such a renderer returns with nothing changed.
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeRenderer":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    string rendererType = args.GetProperty("CommandValueId") as string;
                    if (string.IsNullOrEmpty(rendererType))
                    {
                        return null;
                    }
                    if (graphicsLayer == null)
                    {
                        return null;
                    }

                    string rendererAttributeFieldName = null;
                    ClassBreaksRenderer cbr = graphicsLayer.Renderer as ClassBreaksRenderer;
                    if (cbr != null)
                    {
                        rendererAttributeFieldName = cbr.Field;
                    }
                    else
                    {
                        UniqueValueRenderer uvr = graphicsLayer.Renderer as UniqueValueRenderer;
                        if (uvr != null)
                        {
                            rendererAttributeFieldName = uvr.Field;
                        }
                    }

                    // A layer with no fields returns without any change.
                    IEnumerable<FieldInfo> fis = graphicsLayer.GetFields();
                    if (fis == null || fis.Count() < 1)
                    {
                        return null;
                    }
                    FieldInfo rendererAttributeField = null;
                    // Default pick when no field carries over. For fields [Name: String, When:
                    // DateTime, Pop: Integer], ClassBreaksRenderer picks Pop (the first Decimal,
                    // Double or Integer field) and UniqueValueRenderer picks Name (the first field
                    // that is not DateTime).
                    if (string.IsNullOrEmpty(rendererAttributeFieldName))
                    {
                        if (ClassBreaksRendererType.Equals(rendererType))
                        {
                            rendererAttributeField = fis.FirstOrDefault(f => f.FieldType == FieldType.Decimal || f.FieldType == FieldType.Double || f.FieldType == FieldType.Integer);
                        }
                        else if (UniqueValueRendererType.Equals(rendererType))
                        {
                            rendererAttributeField = fis.FirstOrDefault(f => f.FieldType != FieldType.DateTime);
                        }
                        if (rendererAttributeField == null)
                        {
                            return null;
                        }
                        rendererAttributeFieldName = rendererAttributeField.Name;
                    }
                    else
                    {
                        // The carried-over name is looked up again. If no field on the layer has
                        // that name, the case returns.
                        rendererAttributeField = fis.FirstOrDefault(f => f.Name == rendererAttributeFieldName);
                    }

                    if (rendererAttributeField == null)
                    {
                        return null;
                    }

                    // The helper returns the field it actually used. Its display name, or an empty
                    // string, is sent to the page together with the renderer type; then the ribbon
                    // is refreshed and any existing renderer configuration command is notified.
                    FieldInfo changedAttributeField = LayerRendererHelper.ChangeRenderer(graphicsLayer, rendererType, rendererAttributeField);
                    string changedAttributeFieldName = changedAttributeField != null ? changedAttributeField.DisplayName : string.Empty;
                    InvokeJavascriptMethod("_setLayerRendererProperties", new object[] { rendererType, changedAttributeFieldName });
                    RefreshRibbon();

                    if (configureLayerRendererCommand != null)
                    {
                        configureLayerRendererCommand.NotifyOfRendererModified();
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeAttribute":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }

                    // The new attribute's field name comes from "CommandValueId". If no field has
                    // that name, the helper is still called, with null.
                    string newAttributeName = args.GetProperty("CommandValueId") as string;
                    if (string.IsNullOrEmpty(newAttributeName))
                    {
                        return null;
                    }
                    fis = graphicsLayer.GetFields();
                    if (fis == null || fis.Count() < 1)
                    {
                        return null;
                    }
                    FieldInfo fi = fis.FirstOrDefault(f => f.Name == newAttributeName);
                    FieldInfo changedFi = LayerRendererHelper.ChangeAttributeForRenderer(graphicsLayer, fi);
                    string changedAttributeName = changedFi != null ? changedFi.DisplayName : string.Empty;
                    // The page receives the display name of the field the helper applied, or an
                    // empty string when the helper returns null.
                    InvokeJavascriptMethod("_setAttributeForCurrentRenderer", new object[] { changedAttributeName });

                    if (configureLayerRendererCommand != null)
                    {
                        configureLayerRendererCommand.NotifyOfRendererModified();
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ApplyGradientBrush":
                    // Argument 0 is XAML whose root is a ContentControl holding a
                    // LinearGradientBrush. A parse error is logged and shown, and without a brush
                    // the case returns.
                    LinearGradientBrush linearGradientBrush = null;
                    string xaml = null;
                    xaml = args.GetProperty(0) as string;
                    if (string.IsNullOrEmpty(xaml))
                    {
                        return null;
                    }
                    ContentControl cc = null;
                    try
                    {
                        cc = XamlReader.Load(xaml) as ContentControl;
                        linearGradientBrush = cc.Content as LinearGradientBrush;
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogError(ex);
                        ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(ex.Message);
                    }
                    if (linearGradientBrush == null)
                    {
                        return null;
                    }
                    // On a graphics layer the gradient is applied to the renderer as a color ramp;
                    // a heat map layer takes its gradient stops directly. Other layer types are
                    // left unchanged.
                    if (View.SelectedLayer is GraphicsLayer)
                    {
                        graphicsLayer = View.SelectedLayer as GraphicsLayer;
                        LayerRendererHelper.ApplyColorRampGradientBrushToRenderer(graphicsLayer, linearGradientBrush);
                        if (configureLayerRendererCommand != null)
                        {
                            configureLayerRendererCommand.NotifyOfRendererModified();
                        }
                    }
                    else if (View.SelectedLayer is HeatMapLayer)
                    {
                        HeatMapLayer heatMapLayer = View.SelectedLayer as HeatMapLayer;
                        heatMapLayer.Gradient = linearGradientBrush.GradientStops;
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ColorSchemeOptions":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }

                    // The renderer configuration command is created only once. Its two events push
                    // the renderer type and the attribute display name to the page, and later
                    // renderer cases notify this single instance.
                    if (configureLayerRendererCommand == null)
                    {
                        configureLayerRendererCommand = new ConfigureLayerRendererCommand();
                        configureLayerRendererCommand.LayerRendererChanged += (o, arguments) =>
                            {
                                InvokeJavascriptMethod(
                                    "_setLayerRendererProperties",
                                    new object[] { arguments.RendererType, arguments.RendererAttributeField == null ? string.Empty : arguments.RendererAttributeField.DisplayName ?? string.Empty });
                                RefreshRibbon();
                            };
                        configureLayerRendererCommand.LayerRendererAttributeChanged += (o, arguments) =>
                            {
                                InvokeJavascriptMethod(
                                    "_setAttributeForCurrentRenderer",
                                    new object[] { arguments.RendererAttributeField == null ? string.Empty : arguments.RendererAttributeField.DisplayName ?? string.Empty });
                            };
                    }
                    configureLayerRendererCommand.Execute(null);
                    break;
                #endregion
                #region Heat Map Commands
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AddHeatMap":
                    // Delegates to HeatMapHelper with the selected layer and the view; the table
                    // enables this id through the CanAddHeatMap rule.
                    HeatMapHelper.AddHeatMapLayer(View.SelectedLayer, View);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeHeatMapIntensity":
                    // Applies only when a heat map layer is selected and argument 0 is a boxed
                    // double.
                    if (args == null || !(View.SelectedLayer is HeatMapLayer))
                    {
                        return null;
                    }

                    if (!(args.GetProperty(0) is double))
                    {
                        break;
                    }
                    (View.SelectedLayer as HeatMapLayer).Intensity = (double)args.GetProperty(0);
                    break;
                #endregion
                #region Clustering Commands
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.UseClustering":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }

                    // Clustering is on when "On" reads "true" in any case. Editable layers are
                    // refused with a message, and "On" is reset to false in args so the ribbon
                    // toggle shows off. The ribbon is refreshed in every branch.
                    object onParameter = args.GetProperty("On");
                    bool use = "true".Equals(onParameter != null ? onParameter.ToString() : null, StringComparison.OrdinalIgnoreCase);
                    if (use)
                    {
                        if (!graphicsLayer.GetIsEditable())
                        {
                            ClusterHelper.ApplyClusterer(graphicsLayer);
                        }
                        else
                        {
                            ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(
                                Strings.ClusteringNotAllowedMessage,
                                Strings.ClusteringNotAllowedCaption,
                                MessageBoxButton.OK);
                            args.SetProperty("On", false);
                        }
                    }
                    else
                    {
                        ClusterHelper.RemoveClusterer(graphicsLayer);
                    }
                    RefreshRibbon();
                    break;
                // Reports the layer's clustering state into "On".
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.UseClustering":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }

                    args.SetProperty("On", graphicsLayer.GetUseClustering());
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterMaxPoints":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }
                    // The "Value" property is converted to text and must parse as an integer. "25"
                    // sets 25, while "25.5" fails to parse and nothing changes.
                    int maxPoints;
                    if (!int.TryParse(args.GetProperty("Value").ToString(), out maxPoints))
                    {
                        break;
                    }
                    graphicsLayer.ChangeClusterMaxPoints(maxPoints);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ClusterMaxPoints":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }

                    // Reported into "Value" as a double.
                    args.SetProperty("Value", (double)graphicsLayer.GetClusterMaxPoints());
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterRadius":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }
                    int radius;
                    if (!int.TryParse(args.GetProperty("Value").ToString(), out radius))
                    {
                        break;
                    }
                    graphicsLayer.ChangeClusterRadius(radius);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ClusterRadius":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }

                    args.SetProperty("Value", (double)graphicsLayer.GetClusterRadius());
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterFillColor":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }
                    // Cluster colors arrive as hex strings in argument 0.
                    Color background = Utils.FromHex(args.GetProperty(0) as string);
                    graphicsLayer.ChangeClusterFlareBackground(background);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterForeColor":
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }
                    Color foreground = Utils.FromHex(args.GetProperty(0) as string);
                    graphicsLayer.ChangeClusterFlareForeground(foreground);
                    break;
                #endregion
                #region Poll For Update
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PollForUpdates":
                    // Each auto-update case returns early unless GenericCommand.IsAutoUpdateLayer
                    // accepts the selected layer.
                    if (!GenericCommand.IsAutoUpdateLayer(View.SelectedLayer))
                    {
                        return null;
                    }
                    // Turning polling on sets 30000 ms (30 seconds) and sets the page's interval
                    // type to Seconds; turning it off sets 0.
                    value = args.GetProperty("On");
                    isOn = "true".Equals(value != null ? value.ToString() : null, StringComparison.OrdinalIgnoreCase);
                    interval = (isOn ? 30000 : 0);

                    View.SelectedLayer.SetAutoUpdateInterval(interval);
                    InvokeJavascriptMethod("_setLayerPollIntervalTypeExt", ESRI.ArcGIS.Mapping.Core.PollIntervalType.Seconds.ToString());
                    RefreshRibbon();
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.PollForUpdates":
                    if (!GenericCommand.IsAutoUpdateLayer(View.SelectedLayer))
                    {
                        return null;
                    }
                    // Intervals are stored in milliseconds. At 60000 (one minute) or more, the
                    // page's type is set to Minutes; for example, 120000 ms shows as Minutes. "On"
                    // is true for any positive interval.
                    double seconds = View.SelectedLayer.GetAutoUpdateInterval();
                    if (seconds >= 60000)
                    {
                        InvokeJavascriptMethod("_setLayerPollIntervalTypeExt", ESRI.ArcGIS.Mapping.Core.PollIntervalType.Minutes.ToString());
                    }
                    args.SetProperty("On", (seconds > 0));
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangePollForUpdateType":
                    if (!GenericCommand.IsAutoUpdateLayer(View.SelectedLayer))
                    {
                        return null;
                    }
                    // The new type comes from "CommandValueId". The stored interval is rescaled
                    // only when this type differs from the one the page reports; the page is then
                    // told the new type in either case.
                    string typeValue = args.GetProperty("CommandValueId") as string;
                    if (string.IsNullOrEmpty(typeValue))
                    {
                        return null;
                    }
                    object rs = InvokeJavascriptMethodWithReturn("_getAutoUpdateTypeString", null);
                    if (!rs.ToString().Equals(typeValue))
                    {
                        double existing = View.SelectedLayer.GetAutoUpdateInterval(); // milliseconds
                        double toSet = (ESRI.ArcGIS.Mapping.Core.PollIntervalType.Seconds.ToString().Equals(typeValue)
                                           ? Math.Max(0, existing / 60) // seconds
                                           : Math.Max(0, existing * 60)); // minutes
                        View.SelectedLayer.SetAutoUpdateInterval((int)toSet);
                    }
                    InvokeJavascriptMethod("_setLayerPollIntervalTypeExt", typeValue);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PollForUpdatesSpinner":
                    if (!GenericCommand.IsAutoUpdateLayer(View.SelectedLayer))
                    {
                        return null;
                    }
                    // Converts the spinner value to milliseconds using the page's current type: 45
                    // in Seconds gives 45000, and 5 in Minutes gives 300000. If "Value" does not
                    // parse or the type is neither of these, 0 is stored. When the page reports no
                    // type, the case returns 0 and stores nothing.
                    double intervalToSet = 0; // milliseconds
                    typeValue=InvokeJavascriptMethodWithReturn("_getAutoUpdateTypeString", null) as string;
                    if (string.IsNullOrEmpty(typeValue))
                    {
                        return 0d;
                    }
                    int spinnerValue;
                    if (int.TryParse(args.GetProperty("Value").ToString(), out spinnerValue))
                    {
                        if (ESRI.ArcGIS.Mapping.Core.PollIntervalType.Seconds.ToString().Equals(typeValue))
                        {
                            intervalToSet = spinnerValue * 1000d; // milliseconds
                        }
                        else if (ESRI.ArcGIS.Mapping.Core.PollIntervalType.Minutes.ToString().Equals(typeValue))
                        {
                            intervalToSet = spinnerValue * 60000d;
                        }
                    }
                    View.SelectedLayer.SetAutoUpdateInterval(intervalToSet);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.PollForUpdatesSpinner":
                    if (!GenericCommand.IsAutoUpdateLayer(View.SelectedLayer))
                    {
                        return null;
                    }
                    // Reverses the spinner conversion: 300000 ms shows 5 in Minutes and 300 in
                    // Seconds. An unrecognized type leaves the default of 30, and no type at all
                    // shows 0.
                    double milliseconds = View.SelectedLayer.GetAutoUpdateInterval();
                    typeValue = InvokeJavascriptMethodWithReturn("_getAutoUpdateTypeString", null) as string;
                    if (string.IsNullOrEmpty(typeValue))
                    {
                        args.SetProperty("Value", 0d);
                        break;
                    }
                    // Default to seconds
                    double valueToSetOnTheSpinner = 30;
                    if (ESRI.ArcGIS.Mapping.Core.PollIntervalType.Seconds.ToString().Equals(typeValue))
                    {
                        valueToSetOnTheSpinner = (milliseconds / 1000);
                    }
                    else if (ESRI.ArcGIS.Mapping.Core.PollIntervalType.Minutes.ToString().Equals(typeValue))
                    {
                        valueToSetOnTheSpinner = (milliseconds / 60000);
                    }
                    args.SetProperty("Value", valueToSetOnTheSpinner);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.UpdateOnExtentChanged":
                    if (!GenericCommand.IsAutoUpdateLayer(View.SelectedLayer))
                    {
                        return null;
                    }
                    // Sets from "On" whether the layer updates when the map extent changes, then
                    // refreshes the ribbon.
                    value = args.GetProperty("On");
                    bool enabled = "true".Equals(value != null ? value.ToString() : null, StringComparison.OrdinalIgnoreCase);
                    View.SelectedLayer.SetAutoUpdateOnExtentChanged(enabled);
                    View.SelectedLayer.GetAutoUpdateOnExtentChanged();
                    RefreshRibbon();

                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.UpdateOnExtentChanged":
                    if (!GenericCommand.IsAutoUpdateLayer(View.SelectedLayer))
                    {
                        return null;
                    }
                    // Reports the extent-change update flag into "On".
                    bool rf = View.SelectedLayer.GetAutoUpdateOnExtentChanged();
                    args.SetProperty("On", rf);
                    break;
                #endregion
                #region Feature Retrieval Configuration Commands
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FeatureRetrievalChanged":
                    // Applies only to feature layers. Switching on moves the layer to OnDemand
                    // mode; switching off moves an OnDemand layer back to Snapshot after clearing
                    // its Geometry. A layer already in the requested mode is not updated.
                    FeatureLayer featureLayer = View.SelectedLayer as FeatureLayer;
                    if (featureLayer == null)
                    {
                        return null;
                    }

                    object queryFeaturesOnDemandOnObject = args.GetProperty("On");
                    bool queryFeaturesOnDemandOn = "true".Equals(queryFeaturesOnDemandOnObject != null ? queryFeaturesOnDemandOnObject.ToString() : null, StringComparison.OrdinalIgnoreCase);
                    if (queryFeaturesOnDemandOn)
                    {
                        if (!(featureLayer.Mode == FeatureLayer.QueryMode.OnDemand))
                        {
                            featureLayer.Mode = FeatureLayer.QueryMode.OnDemand;

                            // Temporarily disable client side caching
                            bool oldDisableClientCaching = featureLayer.DisableClientCaching;
                            if (!oldDisableClientCaching)
                            {
                                featureLayer.DisableClientCaching = true;
                            }
                            // DisableClientCaching is set back to false only when it was false
                            // before, so a layer already configured without client caching keeps
                            // that setting.
                            featureLayer.Update();
                            if (!oldDisableClientCaching)
                            {
                                featureLayer.DisableClientCaching = false;
                            }
                        }
                    }
                    else if (featureLayer.Mode == FeatureLayer.QueryMode.OnDemand)
                    {
                        featureLayer.Geometry = null;
                        featureLayer.Mode = FeatureLayer.QueryMode.Snapshot;

                        // Temporarily disable client side caching
                        bool oldDisableClientCaching = featureLayer.DisableClientCaching;
                        if (!oldDisableClientCaching)
                        {
                            featureLayer.DisableClientCaching = true;
                        }
                        featureLayer.Update();
                        if (!oldDisableClientCaching)
                        {
                            featureLayer.DisableClientCaching = false;
                        }
                    }
                    RefreshRibbon();
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.FeatureRetrievalChanged":
                    featureLayer = View.SelectedLayer as FeatureLayer;
                    if (featureLayer == null)
                    {
                        return null;
                    }

                    args.SetProperty("On", featureLayer.Mode == FeatureLayer.QueryMode.OnDemand);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FeatureRetrievalSpinner":
                    featureLayer = View.SelectedLayer as FeatureLayer;
                    if (featureLayer == null)
                    {
                        return null;
                    }

                    int pixelSpacingValue;
                    // Parses "Value" as an integer and applies it as OnDemandCacheSize only when
                    // it is 500 or more: 300 is ignored, 800 is set.
                    if (int.TryParse(args.GetProperty("Value").ToString(), out pixelSpacingValue))
                    {
                        if (pixelSpacingValue >= 500)
                        {
                            featureLayer.OnDemandCacheSize = pixelSpacingValue;
                        }
                    }
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.FeatureRetrievalSpinner":
                    featureLayer = View.SelectedLayer as FeatureLayer;
                    if (featureLayer == null)
                    {
                        return null;
                    }

                    // Reports the current OnDemandCacheSize into "Value".
                    args.SetProperty("Value", featureLayer.OnDemandCacheSize);
                    break;
                #endregion
                #region Select Commands

                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SelectByDraw":
                    // Select by draw needs a graphics layer. It uses the shared instance whose
                    // CanExecute also decides the ribbon state.
                    graphicsLayer = View.SelectedLayer as GraphicsLayer;
                    if (graphicsLayer == null)
                    {
                        return null;
                    }
                    selectByDrawCommand.Execute(null);
                    break;

                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SelectAll":
                    // A new select-all command is created for each call, and the enabled commands
                    // are recomputed afterwards.
                    SelectAllCommand selectAllCommand = new SelectAllCommand();
                    selectAllCommand.Execute(null);
                    RefreshRibbon();
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClearSelection":
                    clearSelectionCommand.Execute(null);
                    RefreshRibbon();
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ZoomToSelection":
                    zoomToSelectionCommand.Execute(null);
                    break;
                case "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FindNearby":
                    // Uses the instance created when the command table was built.
                    findNearbyCommand.Execute(null);
                    break;
                // Unknown ids are ignored and return null.
                default:
                    break;
                #endregion
            }
            return null;
        }

        /// <summary>
        /// Routes a registered command by the suffix of its id, compared ordinally so case must
        /// match. Ids ending in ".QueryCommand" report IsChecked into "On", but only for an
        /// IToggleCommand. Ids ending in ".Configure.Command" open the configuration UI for the
        /// command. Any other id executes the command with args as its parameter.
        /// </summary>
        private static void handleExtensionCommand(string commandId, ScriptObject args, ICommand customCommand)
        {
            if (commandId.EndsWith(QueryCommandSuffix, StringComparison.Ordinal))
            {
                IToggleCommand toggleCommand = customCommand as IToggleCommand;
                if (toggleCommand != null)
                {
                    args.SetProperty("On", toggleCommand.IsChecked());
                }
            }
            else if (commandId.EndsWith(ConfigureCommandSuffix, StringComparison.Ordinal))
            {
                // A new ShowConfigurationUICommand is created for each call and gets the extension
                // command as its parameter. If it cannot execute for that command, nothing
                // happens.
                ShowConfigurationUICommand showConfigureUICommand = new ShowConfigurationUICommand();
                if (showConfigureUICommand.CanExecute(customCommand))
                {
                    showConfigureUICommand.Execute(customCommand);
                }
            }
            else
            {
                customCommand.Execute(args);
            }
        }

        /// <summary>
        /// Recomputes the executable ids and passes them as a JSON array to the page's
        /// "_refreshRibbon". Nothing is sent when the web part's page component cannot be found.
        /// </summary>
        public void RefreshRibbon()
        {
            InvokeJavascriptMethod("_refreshRibbon", new object[] { GetExecutableCommandsJson() });
        }

        /// <summary>
        /// Registers a command under an id so that handleCommand dispatches to it. It returns
        /// without registering when there is no ExtensionsDataManager, when the command is null or
        /// a GenericCommand (those only decide enabled state), or when the id is already
        /// registered, so each id is set up at most once.
        /// </summary>
        private void initializeCommand(string commandId, ICommand commandToExecute)
        {
            if (ExtensionsDataManager == null)
            {
                return;
            }
            if (commandToExecute == null || (commandToExecute is GenericCommand))
            {
                return;
            }

            ICommand commandValue;
            if (InitializedCommands.TryGetValue(commandId, out commandValue))
            {
                return;
            }

            // Saved configuration is read by command id. CanExecuteChanged is hooked so that any
            // change re-sends the executable list to the page.
            String commandConfiguration = ExtensionsDataManager.GetExtensionDataForExtension(commandId);

            commandToExecute.CanExecuteChanged += new EventHandler(command_CanExecuteChanged);
            ISupportsConfiguration configurableCommand = commandToExecute as ISupportsConfiguration;
            if (configurableCommand != null)
            {
                // A failing LoadConfiguration is shown and logged, but the command is still
                // registered afterwards.
                try
                {
                    configurableCommand.LoadConfiguration(commandConfiguration);
                }
                catch (Exception ex)
                {
                    ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(
                            String.Format(
                                Strings.RibbonCommandUnhandledErrorInLoadConfigurationOfExtension,
                                commandToExecute.GetType().FullName,
                                Environment.NewLine + ex.Message));
                    Logger.Instance.LogError(ex);
                }
            }
            InitializedCommands.Add(commandId, commandToExecute);
        }

        private void command_CanExecuteChanged(object sender, EventArgs e)
        {
            RefreshRibbon();
        }

        /// <summary>
        /// Saves the configuration of each registered configurable command under its id. Configure
        /// ids are skipped because they share the instance of their main id. A failing command is
        /// reported and logged, and the rest are still saved.
        /// </summary>
        internal void SaveExtensionsConfigData()
        {
            if (ExtensionsDataManager == null)
            {
                return;
            }

            if (InitializedCommands != null)
            {
                foreach (KeyValuePair<string, ICommand> kv in InitializedCommands)
                {
                    // Entries with a null key or value are skipped.
                    if (kv.Value == null || kv.Key == null)
                    {
                        continue;
                    }
                    if (kv.Key.EndsWith(ConfigureCommandSuffix, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    ISupportsConfiguration c = kv.Value as ISupportsConfiguration;
                    if (c != null)
                    {
                        try
                        {
                            string configurationData = c.SaveConfiguration();
                            // Stored under the same id that initializeCommand uses to load it
                            // back.
                            ExtensionsDataManager.SetExtensionDataForExtension(kv.Key, configurationData);
                        }
                        catch (Exception ex)
                        {
                            ESRI.ArcGIS.Mapping.Controls.MessageBoxDialog.Show(
                                String.Format(
                                    Strings.ErrorUnhandledErrorInSaveConfiguration,
                                    kv.Value.GetType().FullName) + Environment.NewLine + ex.Message);
                            Logger.Instance.LogError(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the print command's saved configuration when it is non-empty, otherwise the
        /// parser's print configuration, which may itself be null.
        /// </summary>
        internal string GetDefaultPrintCommandConfigData(StartupArgumentParser parser)
        {
            if(printCommand != null)
            {
                string configurationData = printCommand.SaveConfiguration();
                if(!string.IsNullOrEmpty(configurationData))
                {
                    return configurationData;
                }
            }
            return parser.PrintConfiguration;
        }

        /// <summary>
        /// Refreshes the ribbon first, then resets the tracked selection count to that of the new
        /// layer (0 when it is not a graphics layer), so the next selection change compares against
        /// the right layer.
        /// </summary>
        public void OnLayerChanged(Layer newLayer)
        {
            // Some command states has nothing to do with layer or Layer selection (commands added by the app and not extensions)
            RefreshRibbon();

            // Temporarily keep track of the state of query menu items for selection changed
            m_currentLayerSelectedGraphicsCount = 0;
            GraphicsLayer gLayer = View.SelectedLayer as GraphicsLayer;
            if (gLayer != null)
            {
                m_currentLayerSelectedGraphicsCount = gLayer.SelectionCount;
            }
        }

        /// <summary>
        /// Refreshes only when the selection count of the selected graphics layer crosses zero: 0
        /// to 3 or 3 to 0 refreshes, 3 to 5 does not. The event arguments are not read.
        /// </summary>
        public void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (View == null)
            {
                return;
            }
            GraphicsLayer gLayer = View.SelectedLayer as GraphicsLayer;
            if (gLayer != null)
            {
                int oldSelectionCount = m_currentLayerSelectedGraphicsCount;
                int currentSelectionCount = gLayer.SelectionCount;

                if (oldSelectionCount == 0 && currentSelectionCount > 0 ||
                    oldSelectionCount > 0 && currentSelectionCount == 0)
                {
                    // The enabled state of Clear Selection,
                    // Select By Draw, Zoom To Selection, Export commands
                    // can get affected for selection change
                    RefreshRibbon();
                }
                // Stored after the comparison so the next event compares against this count; when
                // the selected layer is not a graphics layer, the stored count stays unchanged.
                m_currentLayerSelectedGraphicsCount = gLayer.SelectionCount;
            }
        }

        /// <summary>
        /// Calls a method on the web part's page component and returns its result. Returns null
        /// when the component is missing or the call throws; errors are logged.
        /// </summary>
        public object InvokeJavascriptMethodWithReturn(string methodName, params object[] parameters)
        {
            var mapWebPartScriptObject = getMapWebPartScriptOject();
            if (mapWebPartScriptObject == null)
            {
                return null;
            }
            try
            {
                object rs = mapWebPartScriptObject.Invoke(methodName, parameters);
                return rs;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex);
            }
            return null;
        }

        /// <summary>
        /// Works like the returning variant but discards the result.
        /// </summary>
        public void InvokeJavascriptMethod(string methodName, params object[] parameters)
        {
            var mapWebPartScriptObject = getMapWebPartScriptOject();
            if (mapWebPartScriptObject == null)
            {
                return;
            }
            try
            {
                mapWebPartScriptObject.Invoke(methodName, parameters);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Walks SP.Ribbon.PageManager in the browser window, takes its instance and asks it for
        /// the component registered under WebPartComponentId. If any object on the way is missing,
        /// it returns null.
        /// </summary>
        private ScriptObject getMapWebPartScriptOject()
        {
            if (string.IsNullOrEmpty(WebPartComponentId))
            {
                return null;
            }
            // http://msdn.microsoft.com/en-us/library/ff408154(v=office.14)
            ScriptObject sp = HtmlPage.Window.GetProperty("SP") as ScriptObject; if (sp == null) return null;
            ScriptObject ribbon = sp.GetProperty("Ribbon") as ScriptObject; if (ribbon == null) return null;
            ScriptObject pageManager = ribbon.GetProperty("PageManager") as ScriptObject; if (pageManager == null) return null;
            ScriptObject pageIntanceObject = pageManager.Invoke("get_instance") as ScriptObject; if (pageIntanceObject == null) { return null; }
            // Returns whatever the page manager yields for this id, which may be null.
            ScriptObject mapWebPartObject = pageIntanceObject.Invoke("getPageComponentById", WebPartComponentId) as ScriptObject;
            return mapWebPartObject;
        }

        private Dictionary<string, ICommand> ribbonCommands;
        /// <summary>
        /// Built on first access and kept; later changes to ExtensionCommands, ContainerCommands or
        /// IsEditMode do not rebuild it.
        /// </summary>
        private Dictionary<string, ICommand> RibbonCommands
        {
            get
            {
                if (ribbonCommands == null)
                {
                    ribbonCommands = getRibbonCommands();
                }

                return ribbonCommands;
            }
        }

        /// <summary>
        /// Commands that handleCommand dispatches to directly, keyed by ribbon id. Filled in
        /// getRibbonCommands and by initializeCommand; one instance can appear under several ids.
        /// </summary>
        internal Dictionary<string, ICommand> InitializedCommands = new Dictionary<string, ICommand>();

        /// <summary>
        /// Maps every ribbon id to the object that decides its enabled state. GenericCommand
        /// entries only test the map or selected layer according to their Type; the other entries
        /// are real commands. Dictionary.Add throws on a repeated id, so each id, including those
        /// from extensions and containers, must be unique.
        /// </summary>
        private Dictionary<string, ICommand> getRibbonCommands()
        {
            Dictionary<string, ICommand> ribbonCommands = new Dictionary<string, ICommand>();
            // These three rule objects are shared by many ids. GetExecutableCommands sets their
            // Layer, Map and GeometryType before each check, so every id that shares one is judged
            // against the same state.
            GenericCommand globalCommand = new GenericCommand()
            {
                Type = RibbonCommandType.Global
            };
            GenericCommand layerEnabledCommand = new GenericCommand()
            {
                Type = RibbonCommandType.Layer
            };
            GenericCommand graphicsLayerEnabledCommand = new GenericCommand()
            {
                Type = RibbonCommandType.GraphicsLayer
            };

            // Map
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTab", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabMapGroup", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.BaseMapGallery", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.BaseMapsMenu", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.BaseMapsMenu", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.BrowseForBaseMap", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.EnterUrlForBaseMap", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AddContent", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ShowSearch", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ShowServer", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AddFeed", addGeoRssFeedCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapContents", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.Editing", globalCommand);

            // Tools
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabToolsGroup", globalCommand);
            // The tool commands are put into InitializedCommands here, so initializeCommand later
            // skips them. Their CanExecuteChanged handler is therefore attached directly, and no
            // saved extension configuration is loaded into them.
            AddToolCommand toolCommand = new AddToolCommand(WebAppUrl, RootSiteUrl, SiteUrl, AllowedControls,
                                                            RibbonConfiguration, RibbonXmlHiddenFieldClientId, RibbonConfigurationHiddenFieldClientId,
                                                            ExtensionsDataManager, SharePointServerVersion);
            toolCommand.CanExecuteChanged += new EventHandler(command_CanExecuteChanged);
            const string toolCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AddToolCommand";
            InitializedCommands.Add(toolCommandName, toolCommand);
            ribbonCommands.Add(toolCommandName, toolCommand);

            const string geoProcessToolCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AddGPToolCommand";
            AddToolCommand gpToolCommand = new AddToolCommand(WebAppUrl, RootSiteUrl, SiteUrl, AllowedControls,
                                                            RibbonConfiguration, RibbonXmlHiddenFieldClientId, RibbonConfigurationHiddenFieldClientId,
                                                            ExtensionsDataManager, SharePointServerVersion);
            // This second instance is fixed to GeoprocessingCommand, with DisallowCommandChange
            // set.
            gpToolCommand.CommandType = typeof(GeoprocessingCommand);
            gpToolCommand.DisallowCommandChange = true;
            gpToolCommand.CanExecuteChanged += new EventHandler(command_CanExecuteChanged);
            InitializedCommands.Add(geoProcessToolCommandName, gpToolCommand);
            ribbonCommands.Add(geoProcessToolCommandName, gpToolCommand);

            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabRibbonGroup", globalCommand);

            const string manageRibbonCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ManageRibbonCommand";
            // Registered directly like the tool commands, but no CanExecuteChanged handler is
            // attached here; the same holds for the behavior, configurable-controls and theme
            // commands below.
            ManageRibbonCommand manageRibbonCommand =
                new ManageRibbonCommand(RibbonConfiguration, AllowedControls, RibbonConfigurationHiddenFieldClientId,
                                        RibbonXmlHiddenFieldClientId, WebAppUrl, RootSiteUrl, SiteUrl,
                                        ExtensionsDataManager, WebPartComponentId, SharePointServerVersion);
            InitializedCommands.Add(manageRibbonCommandName, manageRibbonCommand);
            ribbonCommands.Add(manageRibbonCommandName, manageRibbonCommand);

            // Behaviors
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabBehaviorsGroup", globalCommand);
            const string behaviorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ManageBehaviorsCommand";
            // Gets the view's map and extension map behaviors together with the behaviors list and
            // hidden field passed to the constructor.
            ManageBehaviorsCommand behaviorCommand = new ManageBehaviorsCommand(View.Map, View.ExtensionMapBehaviors, ExtensionBehaviors, ExtensionBehaviorsHiddenFieldClientId);
            InitializedCommands.Add(behaviorCommandName, behaviorCommand);
            ribbonCommands.Add(behaviorCommandName, behaviorCommand);

            // Configurable Controls
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabConfigurableControlsGroup", globalCommand);
            const string configureControlsCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ConfigurableControlsCommand";
            ConfigureControlsCommand configureControlsCommand = new ConfigureControlsCommand();
            InitializedCommands.Add(configureControlsCommandName, configureControlsCommand);
            ribbonCommands.Add(configureControlsCommandName, configureControlsCommand);

            // View
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabViewGroup", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToggleFullScreen", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToggleSnapToMapLevels", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ToggleSnapToMapLevels", globalCommand);

            // Print
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand", globalCommand);
            // The print configure and flyout ids exist only in edit mode; outside it they are
            // never reported as executable.
            if (IsEditMode)
            {
                ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand.Configure.Command", globalCommand);
                ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PrintCommand.FlyoutAnchor.Command", globalCommand);
            }

            // Theme Management
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabThemeGroup", globalCommand);

            // The theme commands are registered directly. Each color command targets one
            // ThemeColorProperty and is paired with a query id mapped to the global rule.
            const string restoreDefaultsCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RestoreDefaults";
            RestoreDefaultThemeCommand restoreDefaultsCommand = new RestoreDefaultThemeCommand(MapWebPartStartupOptions);
            ribbonCommands.Add(restoreDefaultsCommandName, restoreDefaultsCommand);
            InitializedCommands.Add(restoreDefaultsCommandName, restoreDefaultsCommand);

            const string showThemesPreviewCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ShowThemePreview";
            ShowPreviewControlCommand showPreviewControlCommand = new ShowPreviewControlCommand(MapWebPartStartupOptions);
            ribbonCommands.Add(showThemesPreviewCommandName, showPreviewControlCommand);
            InitializedCommands.Add(showThemesPreviewCommandName, showPreviewControlCommand);

            const string themeBackgroundStartGradientColorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ThemeBackgroundStartGradientColor";
            ApplyThemeChangeCommand themeBackgroundStartGradientColorCommand = new ApplyThemeChangeCommand(
                MapWebPartStartupOptions, ThemeColorProperty.Dark1);
            ribbonCommands.Add(themeBackgroundStartGradientColorCommandName, themeBackgroundStartGradientColorCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ThemeBackgroundStartGradientColor", globalCommand);
            InitializedCommands.Add(themeBackgroundStartGradientColorCommandName, themeBackgroundStartGradientColorCommand);

            const string themeBackgroundEndGradientColorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ThemeBackgroundEndGradientColor";
            ApplyThemeChangeCommand themeBackgroundEndGradientColorCommand = new ApplyThemeChangeCommand(
                MapWebPartStartupOptions, ThemeColorProperty.Light1);
            ribbonCommands.Add(themeBackgroundEndGradientColorCommandName, themeBackgroundEndGradientColorCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ThemeBackgroundEndGradientColor", globalCommand);
            InitializedCommands.Add(themeBackgroundEndGradientColorCommandName, themeBackgroundEndGradientColorCommand);

            const string themeAccentColorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ThemeAccentColor";
            ApplyThemeChangeCommand themeAccentColorCommand = new ApplyThemeChangeCommand(
                MapWebPartStartupOptions, ThemeColorProperty.Accent);
            ribbonCommands.Add(themeAccentColorCommandName, themeAccentColorCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ThemeAccentColor", globalCommand);
            InitializedCommands.Add(themeAccentColorCommandName, themeAccentColorCommand);

            const string themeAccentTextColorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ThemeAccentTextColor";
            ApplyThemeChangeCommand themeAccentTextColorCommand = new ApplyThemeChangeCommand(
                MapWebPartStartupOptions, ThemeColorProperty.AccentText);
            ribbonCommands.Add(themeAccentTextColorCommandName, themeAccentTextColorCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ThemeAccentTextColor", globalCommand);
            InitializedCommands.Add(themeAccentTextColorCommandName, themeAccentTextColorCommand);

            const string themeBackgroundTextColorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ThemeBackgroundTextColor";
            ApplyThemeChangeCommand themeBackgroundTextColorCommand = new ApplyThemeChangeCommand(
                MapWebPartStartupOptions, ThemeColorProperty.Light2);
            ribbonCommands.Add(themeBackgroundTextColorCommandName, themeBackgroundTextColorCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ThemeBackgroundTextColor", globalCommand);
            InitializedCommands.Add(themeBackgroundTextColorCommandName, themeBackgroundTextColorCommand);

            const string themeSelectionColorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ThemeSelectionColor";
            ApplyThemeChangeCommand themeSelectionColorCommand = new ApplyThemeChangeCommand(
                MapWebPartStartupOptions, ThemeColorProperty.SelectionColor);
            ribbonCommands.Add(themeSelectionColorCommandName, themeSelectionColorCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ThemeSelectionColor", globalCommand);
            InitializedCommands.Add(themeSelectionColorCommandName, themeSelectionColorCommand);

            const string themeSelectionOutlineColorCommandName = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ThemeSelectionOutlineColor";
            ApplyThemeChangeCommand themeSelectionOutlineColorCommand = new ApplyThemeChangeCommand(
                MapWebPartStartupOptions, ThemeColorProperty.SelectionColorOutline);
            ribbonCommands.Add(themeSelectionOutlineColorCommandName, themeSelectionOutlineColorCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ThemeSelectionOutlineColor", globalCommand);
            InitializedCommands.Add(themeSelectionOutlineColorCommandName, themeSelectionOutlineColorCommand);

            // Login
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.MapTabLoginGroup", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToggleBackStageControlCommand", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SignInToAGSOLCommand", globalCommand);

            // Layer
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerTab", globalCommand);
            // LayerTabOrganizeLayerGroup
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerTabOrganizeLayerGroup", globalCommand);
            // The organize ids use dedicated rules for whether the selected layer can be deleted
            // or moved.
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RemoveLayer", new GenericCommand { Type = RibbonCommandType.CanDeleteLayer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RenameLayer", layerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.BringLayerForward", new GenericCommand { Type = RibbonCommandType.CanMoveLayerUp });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SendLayerBackward", new GenericCommand { Type = RibbonCommandType.CanMoveLayerDown });
            // LayerTabConfigureLayerGroup
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerTabConfigureLayerGroup", globalCommand);
            // Both pop-up configuration ids and their query id share the
            // checkIfLayerSupportsPopUpsCommand instance.
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ConfigurePopupFieldsFlyout", checkIfLayerSupportsPopUpsCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ConfigurePopUpFields", checkIfLayerSupportsPopUpsCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ConfigurePopUpFields", checkIfLayerSupportsPopUpsCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ConfigureAttributeDisplayFlyout", graphicsLayerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ConfigureAttributeDisplay", graphicsLayerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ConfigureAttributeDisplay", graphicsLayerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FilterLayer",
                new GenericCommand { Type = RibbonCommandType.FeatureLayer });
            // Created here if needed and shared with the ServiceDetails case; findNearbyCommand
            // below is handled the same way.
            if (serviceDetailsCommand == null)
            {
                serviceDetailsCommand = new ServiceDetailsCommand();
            }
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ServiceDetails", serviceDetailsCommand);

            // LayerTabViewLayerGroup
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerTabViewLayerGroup", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerTransparencyFlyout", layerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerTransparency", layerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.LayerTransparency", layerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RefreshLayer", layerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ShowAttributesDisplay", graphicsLayerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ZoomToAll", layerEnabledCommand);
            // LayerTabAutoUpdateGroup
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerTabAutoUpdateGroup", new GenericCommand { Type = RibbonCommandType.SupportsAutoUpdateCommand });
            // The auto-update ids use two rules: SupportsAutoUpdateCommand for the group and the
            // toggles, ConfiguredForAutoUpdateCommand for the interval spinner and the type
            // drop-down.
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PollForUpdates", new GenericCommand { Type = RibbonCommandType.SupportsAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.PollForUpdates", new GenericCommand { Type = RibbonCommandType.SupportsAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangePollForUpdateType", new GenericCommand { Type = RibbonCommandType.SupportsAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PollForUpdatesSpinner", new GenericCommand { Type = RibbonCommandType.ConfiguredForAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.PollForUpdatesSpinner", new GenericCommand { Type = RibbonCommandType.ConfiguredForAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.PollForUpdatesTypeDropDown", new GenericCommand { Type = RibbonCommandType.ConfiguredForAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.PopulateQueryCommands.PollForUpdatesType", new GenericCommand { Type = RibbonCommandType.ConfiguredForAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.UpdateOnExtentChanged", new GenericCommand { Type = RibbonCommandType.SupportsAutoUpdateCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.UpdateOnExtentChanged", new GenericCommand { Type = RibbonCommandType.SupportsAutoUpdateCommand });
            // The feature retrieval group and toggle use SupportsFeatureRetrievalCommand; the
            // cache size spinner uses ConfiguredForFeatureRetrievalCommand.
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FeatureRetrievalGroup", new GenericCommand { Type = RibbonCommandType.SupportsFeatureRetrievalCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FeatureRetrievalSpinner", new GenericCommand { Type = RibbonCommandType.ConfiguredForFeatureRetrievalCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.FeatureRetrievalSpinner", new GenericCommand { Type = RibbonCommandType.ConfiguredForFeatureRetrievalCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FeatureRetrievalChanged", new GenericCommand { Type = RibbonCommandType.SupportsFeatureRetrievalCommand });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.FeatureRetrievalChanged", new GenericCommand { Type = RibbonCommandType.SupportsFeatureRetrievalCommand });

            // Symbology (Appearance and Clustering Group)
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerSymbologyTab", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerSymbologyTabAppearanceGroup", globalCommand);
            // Renderer Commands
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.RendererDropDown", graphicsLayerEnabledCommand);
            // Attribute and color scheme ids need a class breaks or unique value renderer (color
            // scheme also accepts a heat map); symbol ids need a simple renderer.
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.PopulateQueryCommands.Renderer", graphicsLayerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeRenderer", graphicsLayerEnabledCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeAttribute", new GenericCommand { Type = RibbonCommandType.ClassBreaksOrUniqueValueRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AttributeDropDown", new GenericCommand { Type = RibbonCommandType.ClassBreaksOrUniqueValueRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.PopulateQueryCommands.Attribute", new GenericCommand { Type = RibbonCommandType.ClassBreaksOrUniqueValueRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ColorSchemeFlyout", new GenericCommand { Type = RibbonCommandType.HeatMapOrClassBreaksOrUniqueValueRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ColorScheme", new GenericCommand { Type = RibbonCommandType.HeatMapOrClassBreaksOrUniqueValueRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ColorScheme", new GenericCommand { Type = RibbonCommandType.HeatMapOrClassBreaksOrUniqueValueRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ColorSchemeOptions", new GenericCommand { Type = RibbonCommandType.ClassBreaksOrUniqueValueRenderer });
            // Symbol (Simple Renderer commnands)
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SymbolFlyout", new GenericCommand { Type = RibbonCommandType.SimpleRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.Symbol", new GenericCommand { Type = RibbonCommandType.SimpleRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.Symbol", new GenericCommand { Type = RibbonCommandType.SimpleRenderer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.IncreaseSymbolSize", new GenericCommand { Type = RibbonCommandType.CanChangeMarkerSymbol });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.DecreaseSymbolSize", new GenericCommand { Type = RibbonCommandType.CanChangeMarkerSymbol });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.IncreaseSymbolBorderWidth", new GenericCommand { Type = RibbonCommandType.CanChangeBorderWidth });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.DecreaseSymbolBorderWidth", new GenericCommand { Type = RibbonCommandType.CanChangeBorderWidth });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SymbolBorderColorFlyout", new GenericCommand { Type = RibbonCommandType.CanChangeBorderColor });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SymbolBorderColor", new GenericCommand { Type = RibbonCommandType.CanChangeBorderColor });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.SymbolBorderColor", new GenericCommand { Type = RibbonCommandType.CanChangeBorderColor });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SymbolFillColorFlyout", new GenericCommand { Type = RibbonCommandType.CanChangeFillColor });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SymbolFillColor", new GenericCommand { Type = RibbonCommandType.CanChangeFillColor });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.SymbolFillColor", new GenericCommand { Type = RibbonCommandType.CanChangeFillColor });
            // Heat Map Commands
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.AddHeatMap", new GenericCommand { Type = RibbonCommandType.CanAddHeatMap });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.HeatMapIntensityFlyout", new GenericCommand { Type = RibbonCommandType.HeatMapLayer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.HeatMapIntensity", new GenericCommand { Type = RibbonCommandType.HeatMapLayer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.HeatMapIntensity", new GenericCommand { Type = RibbonCommandType.HeatMapLayer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeHeatMapIntensity", new GenericCommand { Type = RibbonCommandType.HeatMapLayer });
            // Clustering
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.LayerSymbologyTabClusteringGroup", layerEnabledCommand);
            // UseClustering needs a point layer; the cluster settings need the Clusterer rule.
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.UseClustering", new GenericCommand { Type = RibbonCommandType.PointLayer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.UseClustering", new GenericCommand { Type = RibbonCommandType.PointLayer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterMaxPoints", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ClusterMaxPoints", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterRadius", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ClusterRadius", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterFillColorFlyout", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterFillColor", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ClusterFillColor", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterForeColorFlyout", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClusterForeColor", new GenericCommand { Type = RibbonCommandType.Clusterer });
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.QueryCommands.ClusterForeColor", new GenericCommand { Type = RibbonCommandType.Clusterer });

            // Tools
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ToolsTab", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SelectionToolsGroup", globalCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SelectAll", graphicsLayerEnabledCommand);
            // Selection tools map to real commands rather than rules, so their own CanExecute
            // decides their state.
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ClearSelection", clearSelectionCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.SelectByDraw", selectByDrawCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ZoomToSelection", zoomToSelectionCommand);
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ExportSelection", new GenericCommand { Type = RibbonCommandType.Selection });
            if (findNearbyCommand == null)
            {
                findNearbyCommand = new FindNearbyCommand();
            }
            ribbonCommands.Add("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.FindNearby", findNearbyCommand);

            // Configurable commands
            if (ExtensionCommands != null && View.ExtensionCommands != null)
            {
                // add geoprocessing if not already present - might be persisted in config, but be safe
                if (View.ExtensionCommands.FirstOrDefault(c => c.GetType().Equals(typeof(GeoprocessingCommand))) == null)
                {
                    // createCommandForExtension can create only types found in this collection, so
                    // template instances of GeoprocessingCommand and PrintCommand are added when
                    // missing.
                    View.ExtensionCommands.Add(new GeoprocessingCommand());
                }

                // add print if not already present - might be persisted in config, but be safe
                if (View.ExtensionCommands.FirstOrDefault(c => c.GetType().Equals(typeof(PrintCommand))) == null)
                {
                    View.ExtensionCommands.Add(new PrintCommand());
                }

                // A new instance is created for each declared extension. A failure raises
                // ExtensionInitializationFailed with the title, optional path and CommandValueId,
                // and that entry is skipped instead of stopping the table build.
                foreach (ExtensionCommand extensionCommand in ExtensionCommands)
                {
                    ICommand command = createCommandForExtension(extensionCommand, View.ExtensionCommands);
                    if (command == null)
                    {
                        string sPath = string.Empty;
                        if (!string.IsNullOrEmpty(extensionCommand.Path))
                        {
                            sPath = String.Format(ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources.Strings.Path, extensionCommand.Path);
                        }

                        // Handle the exception instead of crashing the web part
                        OnExtensionInitializationFailed(new ExceptionEventArgs(
                                                            new Exception(
                                                                string.Format(
                                                                    ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources.Strings.ExceptionFailedToInstantiateCommand,
                                                                    extensionCommand.Title,
                                                                    sPath),
                                                                new Exception(
                                                                    Strings.ExceptionTypeNotLoaded + " " +
                                                                    extensionCommand.CommandValueId))));
                        continue;
                    }

                    string commandDefinitionId;
                    // In edit mode, a configurable extension with ControlId "X" gets
                    // "X.FlyoutAnchor.Command" and "X.Configure.Command" mapped to the global rule
                    // and "X.Command" mapped to the command itself. The configure id is registered
                    // directly and the main id through initializeCommand, which loads its saved
                    // configuration. Otherwise the command is keyed by its declared Command id.
                    if (IsEditMode && command is ISupportsConfiguration)
                    {
                        ribbonCommands.Add(String.Format("{0}.FlyoutAnchor.Command", extensionCommand.ControlId), globalCommand);
                        const string commandSuffix = ".Command";
                        commandDefinitionId = String.Format("{0}.Configure.Command", extensionCommand.ControlId);
                        string mainCommandId = String.Format("{0}{1}", extensionCommand.ControlId, commandSuffix);
                        ribbonCommands.Add(commandDefinitionId, globalCommand);
                        ribbonCommands.Add(mainCommandId, command);
                        InitializedCommands.Add(commandDefinitionId, command);
                        initializeCommand(mainCommandId, command);
                    }
                    else
                    {
                        ribbonCommands.Add(extensionCommand.Command, command);
                    }

                    // A declared QueryCommand id maps to the same instance; once registered, ids
                    // ending in ".QueryCommand" are answered from IToggleCommand.IsChecked.
                    if (!String.IsNullOrEmpty(extensionCommand.QueryCommand))
                    {
                        ribbonCommands.Add(extensionCommand.QueryCommand, command);
                    }
                }
            }

            // Container Commands
            if (ContainerCommands != null)
            {
                // Each container id maps to the shared global rule.
                foreach (string containerCommand in ContainerCommands)
                {
                    ribbonCommands.Add(containerCommand, globalCommand);
                }
            }
            return ribbonCommands;
        }

        /// <summary>
        /// Delegates to the view.
        /// </summary>
        private System.Windows.Interactivity.Behavior<Map> getMapBehaviorForExtensionBehavior(ExtensionBehavior extensionBehavior)
        {
            return View.getMapBehaviorForExtensionBehavior(extensionBehavior);
        }

        /// <summary>
        /// Creates a new command whose type matches the extension's CommandValueId. For
        /// "Type=Ns.Cmd;Assembly=Lib", "Ns.Cmd" and "Lib" must equal a candidate's Type.FullName
        /// and Assembly.FullName exactly. The first matching template in customCommands supplies
        /// the type, and a new instance is created from its assembly. Returns null for a missing
        /// id, fewer than two parts or no match.
        /// </summary>
        private ICommand createCommandForExtension(ExtensionCommand extensionCommand, ObservableCollection<ICommand> customCommands)
        {
            if (extensionCommand == null || String.IsNullOrEmpty(extensionCommand.CommandValueId)
                || customCommands == null)
            {
                return null;
            }
            string[] typeAndAssemblyInformation = extensionCommand.CommandValueId.Split(STRING_SEPARATOR);
            if (typeAndAssemblyInformation == null || typeAndAssemblyInformation.Length < 2)
            {
                return null;
            }
            // Replace removes each prefix wherever it occurs, not only at the start; parts after
            // the second separator are ignored.
            string typeName = typeAndAssemblyInformation[0].Replace(TYPE_NAME_SEPARATOR, "");
            string assemblyName = typeAndAssemblyInformation[1].Replace(ASSEMBLY_NAME_SEPARATOR, "");

            foreach (ICommand command in customCommands)
            {
                if (command == null)
                {
                    continue;
                }
                Type type = command.GetType();
                if (type.FullName != typeName || type.Assembly.FullName != assemblyName)
                {
                    continue;
                }
                ICommand newCommand = type.Assembly.CreateInstance(type.FullName) as ICommand;

                return newCommand;
            }
            return null;
        }

        /// <summary>
        /// Gets a list of commands in the SharePoint Ribbon which can be executed.
        /// The returned list will include container commands as well because they can be executed.
        /// </summary>
        public List<string> GetExecutableCommands()
        {
            // The first call builds the table, which also creates the extension commands. Each
            // non-generic command is registered through initializeCommand as it is checked, so
            // this call is what makes most real commands dispatchable by handleCommand.
            Dictionary<string, ICommand> commands = RibbonCommands;
            Map map = View.Map;
            Layer selectedLayer = View.SelectedLayer;
            // Geometry type is Unknown unless the selected layer is a graphics layer.
            GeometryType geometryType = View.SelectedLayer is GraphicsLayer ? (View.SelectedLayer as GraphicsLayer).GetGeometryType() : GeometryType.Unknown;
            List<string> rs = new List<string>();
            if (commands != null)
            {
                foreach (KeyValuePair<string, ICommand> kv in commands)
                {
                    GenericCommand gc = kv.Value as GenericCommand;
                    if (gc != null)
                    {
                        // Rule objects are pointed at the current map, layer and geometry before
                        // their CanExecute is asked.
                        gc.Layer = selectedLayer;
                        gc.Map = map;
                        gc.GeometryType = geometryType;
                    }
                    initializeCommand(kv.Key, kv.Value);
                    // A CanExecute that throws leaves its id out of the list instead of stopping
                    // the refresh.
                    try
                    {
                        if (kv.Value.CanExecute(null))
                        {
                            rs.Add(kv.Key);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return rs;
        }

        /// <summary>
        /// Serializes the list as a JSON array of id strings for the page.
        /// </summary>
        public string GetExecutableCommandsJson()
        {
            List<string> commands = GetExecutableCommands();
            return ESRI.ArcGIS.Mapping.Core.JsonSerializer.Serialize<List<string>>(commands);
        }

        /// <summary>
        /// Flattens a theme color set into twelve colors in a fixed order: four text and background
        /// colors, six accents, then hyperlink and followed hyperlink. A null set gives an empty
        /// collection.
        /// </summary>
        internal static Collection<Color> ConvertThemeSetToCollectionOfColors(ThemeColorSet colorSet)
        {
            if (colorSet == null)
            {
                return new Collection<Color>();
            }
            Collection<Color> colors = new Collection<Color>();
            colors.Add(colorSet.TextBackgroundDark1);
            colors.Add(colorSet.TextBackgroundLight1);
            colors.Add(colorSet.TextBackgroundDark2);
            colors.Add(colorSet.TextBackgroundLight2);
            colors.Add(colorSet.Accent1);
            colors.Add(colorSet.Accent2);
            colors.Add(colorSet.Accent3);
            colors.Add(colorSet.Accent4);
            colors.Add(colorSet.Accent5);
            colors.Add(colorSet.Accent6);
            colors.Add(colorSet.Hyperlink);
            colors.Add(colorSet.FollowedHyperlink);

            return colors;
        }

        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed between the check and the
        /// call cannot lead to invoking null.
        /// </summary>
        protected virtual void OnExtensionInitializationFailed(ExceptionEventArgs args)
        {
            EventHandler<ExceptionEventArgs> handler = ExtensionInitializationFailed;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Raised from getRibbonCommands for each declared extension command that cannot be
        /// created.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ExtensionInitializationFailed;
    }
}
