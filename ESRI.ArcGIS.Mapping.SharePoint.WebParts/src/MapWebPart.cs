/*
 * Hosts a Silverlight map application inside a SharePoint page and connects it to the SharePoint
 * ribbon. CreateChildControls either adds a SilverlightControlHost or replaces the content with an
 * expiry message. OnPreRender fills the host's InitializationData with site URLs,
 * configuration-list values, personalized settings and ribbon data. It also registers client
 * script that creates the JavaScript page component and, when a contextual tab is built, adds that
 * component to the ribbon page manager. Ribbon XML comes from personalized
 * RibbonXml/RibbonXml_User or from a generated full-command configuration, is prefixed with the
 * page component id, filtered by the allowed controls in RibbonConfiguration, and registered as
 * ribbon data extensions. Data views received through web part connections are collected before
 * prerender and sent to the host as layer information.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;
using ESRI.ArcGIS.Mapping.SharePoint.ServerControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Web.CommandUI;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Types;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    /// <summary>
    /// Provides the ribbon contextual group through WebPartContextualInfo
    /// (IWebPartPageComponentProvider). State shared across the request lifecycle is isEditMode,
    /// mapToolPart, the host control and the cached extension and ribbon values.
    /// </summary>
    [ToolboxItem(false)]
    public class MapWebPart : System.Web.UI.WebControls.WebParts.WebPart, IMapWebPart, IWebPartPageComponentProvider
    {
        #region Members
        /// <summary>
        /// The expiry message, link URL and link text stay empty unless CheckExpiration finds all
        /// three values together with a past date; CreateChildControls renders them in place of the
        /// map.
        /// </summary>
        private string expireMessage = "";
        private string expireLinkUrl = "";
        private string expireLinkText = "";

        /// <summary>
        /// Created only on the non-expired path of CreateChildControls, so it stays null when the
        /// part shows the expiry message; OnPreRender returns early in that case.
        /// </summary>
        private SilverlightControlHost SilverlightControlHost
        {
            get;
            set;
        }
        /// <summary>
        /// Set from the web part manager in CreateChildControls and OnEditModeChanged. It switches
        /// ribbon handling between filtering (view) and configuration (edit), and decides which
        /// client IDs go into initialization data and the startup script.
        /// </summary>
        private bool isEditMode;
        /// <summary>
        /// Assigned only in CreateEditorParts. OnPreRender reads it to find the hosting ToolPane's
        /// OK and Apply buttons, and initializeSilverlightComponent reads it to build hidden-field
        /// client IDs.
        /// </summary>
        private MapWebPartEditorPart mapToolPart;
        /// <summary>
        /// Becomes true only when CheckExpiration succeeds completely; it short-circuits both
        /// CreateChildControls and OnPreRender.
        /// </summary>
        private bool isExpired;
        /// <summary>
        /// Each connected table provider adds one view through onGetTableData; OnPreRender turns
        /// every collected view into one layer entry.
        /// </summary>
        private List<DataView> _dataTableViews = new List<DataView>();

        #endregion

        #region Personalizable Properties
        /// <summary>
        /// Backing fields for the shared ribbon configuration and extension behaviors; the property
        /// getters fill them lazily with defaults.
        /// </summary>
        private string ribbonConfiguration;
        private string extensionBehaviors;

        /// <summary>
        /// User-scope backing fields; their getters fall back to the shared values when these are
        /// unset.
        /// </summary>
        private string ribbonConfiguration_User;
        private string ribbonXml_User;
        private string extensionBehaviors_User;

        #endregion

        #region Overidden Methods
        /// <summary>
        /// Reads the embedded ExpireInfo.txt resource one line at a time. A line containing "Date="
        /// is parsed with the invariant culture and compared with local time. Lines with
        /// "Message=", "LinkText=" or "LinkUrl=" keep the text after the key; for example
        /// "LinkText=Renew" gives Substring(9) = "Renew". Any exception, including a missing
        /// resource (a null stream makes the StreamReader constructor throw), is swallowed and
        /// leaves the part not expired.
        /// </summary>
        private void CheckExpiration()
        {
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var stream = assembly.GetManifestResourceStream("ESRI.ArcGIS.Mapping.SharePoint.WebParts.ExpireInfo.txt");
                string linkUrl = "";
                string message = "";
                string linkText = "";
                bool expired = false;
                using (var reader = new StreamReader(stream))
                {
                    string line = "";
                    string dateText = "";
                    while (!reader.EndOfStream)
                    {
                        line = reader.ReadLine();
                        if (line.Contains("Date="))
                        {
                            dateText = line.Substring(5);
                            // A date that cannot be parsed is ignored, so that line cannot mark
                            // the part as expired.
                            try
                            {
                                var expireDate = DateTime.Parse(dateText, CultureInfo.InvariantCulture);
                                if (DateTime.Now > expireDate)
                                {
                                    expired = true;
                                }
                            }
                            catch
                            {
                            }
                            // A date line is never also examined as a message or link line.
                            continue;
                        }
                        if (line.Contains("Message="))
                        {
                            message = line.Substring(8);
                        }
                        else if (line.Contains("LinkText="))
                        {
                            linkText = line.Substring(9);
                        }
                        else if (line.Contains("LinkUrl="))
                        {
                            linkUrl = line.Substring(8);
                        }
                    }
                }
                // All four conditions must hold. A past date with any of the message, link text or
                // link URL missing leaves every expiry field unchanged.
                if (expired && !string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(linkText) && !string.IsNullOrEmpty(linkUrl))
                {
                    isExpired = true;
                    expireMessage = message;
                    expireLinkText = linkText;
                    expireLinkUrl = linkUrl;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// On the expired path, Controls.Clear drops whatever the base class created, and the
        /// method returns before any host exists. Otherwise the xap and splash-screen paths are
        /// resolved from the framework files library and the host is added.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            string fileURL;
            if (isExpired)
            {
                var lt = new Literal();
                lt.Text =expireMessage;
                var hl = new HyperLink();
                hl.Text =expireLinkText;
                hl.NavigateUrl =expireLinkUrl;
                hl.Target ="_blank";
                Controls.Clear ();
                Controls.Add(lt);
                Controls.Add(hl);
                return;
            }
            fileURL = FrameworkFilesSharedDocumentsListHelper.GetFilePath("xap/ESRI.ArcGIS.Mapping.Sharepoint.Client.MapWebPart.xap", null);
            var fileURLSplash = FrameworkFilesSharedDocumentsListHelper.GetFilePath("xap/SplashScreen.xaml", null);

            // The host ID is prefixed with this part's ID so that several map parts on one page
            // get distinct host IDs. The host's culture follows the current web's locale.
            SilverlightControlHost = new SilverlightControlHost
                {
                    ID = string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.SilverlightControl", ID),
                    Width = new Unit(100, UnitType.Percentage),
                    Height = new Unit(99, UnitType.Percentage),
                    Source = fileURL,
                    Culture = SPContext.Current.Web.Locale.Name,
                    SplashScreenSouce = fileURLSplash
                };
            Controls.Add(SilverlightControlHost);

            // Edit mode is on only when the page is in edit display mode and this specific part is
            // the selected one. Other parts on an edit-mode page stay in view mode.
            if (WebPartManager != null && WebPartManager.DisplayMode == WebPartManager.EditDisplayMode &&
                WebPartManager.SelectedWebPart == this)
            {
                isEditMode = true;
            }
        }

        /// <summary>
        /// Requires CreateChildControls to have created the host; the startup script and the
        /// ScriptControl use this ID to find the Silverlight object.
        /// </summary>
        protected string SilverlightControlClientId
        {
            get { return SilverlightControlHost.ClientID; }
        }

        /// <summary>
        /// When no manager is available, the flag is simply inverted, which assumes every call to
        /// this method flips the mode.
        /// </summary>
        protected override void OnEditModeChanged(EventArgs e)
        {
            base.OnEditModeChanged(e);

            //during postback, edit mode will be reset to false, but web part manager is not yet available at "initilization" stage.
            if (WebPartManager != null)
            {
                isEditMode = WebPartManager.DisplayMode == WebPartManager.EditDisplayMode &&
                             WebPartManager.SelectedWebPart == this;
            }
            else
            {
                isEditMode = !isEditMode;
            }
        }

        /// <summary>
        /// The editor part receives this part's ClientID. It is kept in mapToolPart so that
        /// OnPreRender and initializeSilverlightComponent can derive client IDs such as
        /// "{editorClientId}_MapConfiguration".
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            mapToolPart = new MapWebPartEditorPart(ClientID);
            return new EditorPartCollection(new EditorPart[] { mapToolPart });
        }


        /// <summary>
        /// Nothing is rendered for an expired part. During client callbacks (Page.IsCallback) the
        /// ribbon, script and initialization work is skipped, but connected layer data below is
        /// still processed.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (isExpired)
            {
                return;
            }

            
            if (!Page.IsCallback)
            {
                string ribbonConfig = string.Empty;
                // The user configuration is used only in user personalization scope and only when
                // it is longer than two characters. An empty JSON array "[]" has length 2, so it
                // falls back to the shared RibbonConfiguration.
                if (WebPartManager != null && WebPartManager.Personalization.Scope == PersonalizationScope.User &&
                    RibbonConfiguration_User != null && RibbonConfiguration_User.Length > 2)
                {
                    ribbonConfig = RibbonConfiguration_User;
                }
                else
                {
                    ribbonConfig = RibbonConfiguration;
                }
                var tabs = new List<ESRI.ArcGIS.Mapping.Core.RibbonControl>();
                if (!string.IsNullOrEmpty(ribbonConfig))
                {
                    // The allowed-control list passed to addContextualTab. It stays an empty list
                    // when no configuration text exists.
                    tabs = JsonSerializer.Deserialize<List<ESRI.ArcGIS.Mapping.Core.RibbonControl>>(ribbonConfig);
                }
                if (SilverlightControlHost != null)
                {
                    // When neither the part nor its zone has a height, a fixed 500 px is used
                    // instead of a percentage of an unsized zone.
                    if (Height.IsEmpty && Zone != null && Zone.Height.Value == 0)
                    {
                        SilverlightControlHost.Height = new Unit(500, UnitType.Pixel);
                    }
                    else
                    {
                        SilverlightControlHost.Height = new Unit(99, UnitType.Percentage);
                    }
                    // Fills InitializationData before the host renders; the JSON received here
                    // also yields the AllowedCommandsInRibbon list.
                    initializeSilverlightComponent(ribbonConfig);
                }
                // The same component id appears in the contextual tab XML, the JavaScript page
                // component and the initialization data, which lets them find each other.
                var webPartComponentId = SPRibbon.GetWebPartPageComponentId(this);

                string okButtonClientId = string.Empty,
                       applyButtonClientId = string.Empty;
                // The ToolPane's OK and Apply client IDs go to the client ScriptControl; they stay
                // empty strings outside edit mode or when the editor part is not in a ToolPane.
                if (isEditMode)
                {
                    var tp = mapToolPart.Parent as ToolPane;
                    if (tp != null)
                    {
                        if (tp.OK != null)
                        {
                            okButtonClientId = tp.OK.ClientID;
                        }
                        if (tp.Apply != null)
                        {
                            applyButtonClientId = tp.Apply.ClientID;
                        }

                    }
                }
                // The client script is an embedded web resource registered with SP.SOD under a
                // key, so that executeFunc in the startup block can load it on demand.
                var jsPath = Page.ClientScript.GetWebResourceUrl(typeof(MapWebPart),
                                                                 "ESRI.ArcGIS.Mapping.SharePoint.WebParts.Javascript.ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.js");                
                var callBackScript = string.Format("SP.SOD.registerSod(\"ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.js\", \"{0}\");",
                                                   jsPath);
                // Registration uses a fixed type and key, so only one block per page is emitted
                // even with several map parts.
                Page.ClientScript.RegisterClientScriptBlock(
                    typeof(MapWebPart),
                    "_scriptRegistration",
                    callBackScript,
                    true
                    );
                // Ribbon script dependencies are requested only when the page has a ribbon.
                var ribbon = SPRibbon.GetCurrent(Page);
                if (ribbon != null)
                {
                    ScriptLink.RegisterScriptAfterUI(Page, "SP.Core.js", false, true);
                    ScriptLink.RegisterScriptAfterUI(Page, "CUI.js", false, true);
                    ScriptLink.RegisterScriptAfterUI(Page, "core.js", true, false);
                    ScriptLink.RegisterScriptAfterUI(Page, "SP.Ribbon.js", false, true);
                    ScriptLink.RegisterScriptAfterUI(Page, "SP.Runtime.js", false, true);
                    ScriptLink.RegisterScriptAfterUI(Page, "SP.js", false, true);
                }

                List<string> additionalConfigurationCommands;
                // The startup script, and with it the client page component, is registered only
                // when a contextual tab was actually built. In view mode this fails when filtering
                // leaves no tabs or when the ribbon XML cannot be processed.
                if (addContextualTab(tabs, out additionalConfigurationCommands))
                {
                    var siteUrl = SPContext.Current.Web.Url;
                    var rootSiteUrl = SPContext.Current.Site.RootWeb.Url;
                    var webappUrl = SharepointUtils.GetWebAppUrlOfCurrentSite();
                    var fileURLDynamicContentLoader = FrameworkFilesSharedDocumentsListHelper.GetFilePath(
                        "xap/ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader.xap", null);


                    var sharePointServerVersionString = SharepointUtils.GetInstalledSharePointVersion().ToString();

                    // Doubled braces are literal braces in string.Format. Placeholders 0–11 follow
                    // the argument order below. The progress handler shows a rounded percentage:
                    // progress 0.456 gives Math.round(456 / 10) = 46, shown as "Loading: 46%". The
                    // rest waits for sp.ribbon.js, loads MapWebPart.js, then creates the page
                    // component and adds it to the ribbon page manager, returning if there is
                    // none. In edit mode it signals focus. On Sys init it attaches the
                    // ScriptControl to the element whose ID is this part's ClientID.
                    var startUpScriptBlock = string.Format(@"
                    function _esri_onSourceDownloadProgressChanged(sender, eventArgs){{
                        sender.findName(""uxStatus"").Text = ""Loading: "" + Math.round((eventArgs.progress * 1000) / 10) + ""%"";
                        sender.findName(""uxProgressBar"").ScaleX = eventArgs.progress;
                    }}
                    SP.SOD.executeOrDelayUntilScriptLoaded(function(){{
                        SP.SOD.executeFunc(""ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.js"", ""ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart"", function(){{                                                                                                                                                            
                            var mapWebPart = new ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart('{0}', '{1}', {2}, '{6}','{7}','{8}','{9}','{10}', '{11}');                        
                            var rpm = SP.Ribbon.PageManager.get_instance();  
                            if(!rpm){{return;}}
                            rpm.addPageComponent(mapWebPart);  
                            SP.UI.Workspace.add_resized(function(){{
                                mapWebPart._updateRibbonSignInButton_Silverlight();
                            }});                  
                            if(mapWebPart && mapWebPart._isEditMode)
                                mapWebPart._signalFocusReceived();
                            Sys.Application.add_init(function(){{                    
                                $create(ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.ScriptControl, {{silverlightControlId:'{1}', isEditMode:{2},okButtonClientId:'{3}',applyButtonClientId:'{4}'}}, null, null, $get('{5}'));
                            }});
                                }});
                   
                    }}, ""sp.ribbon.js"");",
                                                          webPartComponentId,
                                                          SilverlightControlClientId,
                                                          isEditMode ? "true" : " false",
                                                          okButtonClientId,
                                                          applyButtonClientId,
                                                          ClientID,
                                                          rootSiteUrl,
                                                          siteUrl,
                                                          webappUrl,
                                                          fileURLDynamicContentLoader,
                                                          Thread.CurrentThread.CurrentCulture.Name,
                                                          sharePointServerVersionString);
                    // The key includes ClientID, so each map part on the page registers its own
                    // startup block.
                    Page.ClientScript.RegisterClientScriptBlock(
                        typeof(MapWebPart),
                        ClientID + "_startupScript",
                        startUpScriptBlock,
                        true
                        );
                }
                // The name matches the progress function defined at the top of the startup script
                // block.
                SilverlightControlHost.OnSourceDownloadProgressChangedJavaScriptHandler = "_esri_onSourceDownloadProgressChanged";


            }
            // Each collected view becomes one layer. Its ID is the table name, or a new GUID when
            // the view has no table. Coordinates are read from the fixed ShapeX, ShapeY and Shape
            // columns in the GCS spatial reference constant.
            if (_dataTableViews != null && _dataTableViews.Count > 0)
            {
                var layers = new List<MapWebPartConsumerConnectionLayerInfo>();
                foreach (DataView table in _dataTableViews)
                {
                    var info = new MapWebPartConsumerConnectionLayerInfo
                    {
                        ID = table.Table != null ? table.Table.TableName : Guid.NewGuid().ToString(),
                        Data = convertDataViewToDictionaryCollection(table),
                        Fields = getSchemaForDataTable(table),
                        XColumnName = "ShapeX",
                        YColumnName = "ShapeY",
                        ShapeColumnName = "Shape",
                        LayerSpatialReference = SPConstants.GCSSpatialReference
                    };
                    layers.Add(info);
                }
                // DBNull is passed as an extra type because row dictionaries keep DBNull cell
                // values; only null values are dropped.
                var layersJson = JsonSerializer.Serialize<List<MapWebPartConsumerConnectionLayerInfo>>(layers, new Type[] { typeof(DBNull) });
                // During an async postback the Silverlight control already exists on the client,
                // so the layers are sent as a RefreshLayers call. On a full load they travel with
                // the initialization data instead.
                if(IsAsyncPostBack)
                    SilverlightControlHost.CallbackMethodInvokes.Add( new SilverlightCallbackMethodInvoke(){ MethodName = "RefreshLayers", Argument = layersJson } );
                else
                    SilverlightControlHost.InitializationData.Add("MapWebPartConnectedLayers", layersJson);
            }

        }
        #endregion

        #region Personalizable Property

        [Personalizable(PersonalizationScope.Shared)] public string MapConfiguration { get; set; }

        [Personalizable(PersonalizationScope.Shared)] public string ProxyUrl { get; set; }

        [Personalizable(PersonalizationScope.Shared)] public string Connections { get; set; }

        [Personalizable(PersonalizationScope.Shared)] public string CustomBaseMapUrl { get; set; }

        /// <summary>
        /// If the value is null, it is lazily set to the default allowed-controls JSON. When that
        /// default returns null (no Page or ClientID yet), the field stays null and the default is
        /// retried on the next read. An explicitly set empty string is kept as is.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        public string RibbonConfiguration
        {
            get
            {
                if (ribbonConfiguration == null)
                {
                    ribbonConfiguration = getDefaultRuntimeRibbonControlsJson();
                }
                return ribbonConfiguration;
            }
            set { ribbonConfiguration = value; }
        }

        /// <summary>
        /// Customized ribbon XML. When it is empty, GetConfiguredRibbonXml uses the generated
        /// full-command XML; WebPartContextualInfo rewrites this value through MigrationHelper.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)] public string RibbonXml { get; set; }

        /// <summary>
        /// Unlike RibbonConfiguration, an empty string is also replaced, here by the default list
        /// holding the Identify behavior.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        public string ExtensionBehaviors
        {
            get
            {
                if (string.IsNullOrEmpty(extensionBehaviors))
                {
                    extensionBehaviors = getDefaultExtensionBehaviorsJson();
                }
                return extensionBehaviors;
            }
            set { extensionBehaviors = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        public string MapWebPartStartupOptions { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public string CustomExtensions { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public string ToolsConfiguration { get; set; }


        [Personalizable(PersonalizationScope.User)]
        public string MapConfiguration_User { get; set; }

        [Personalizable(PersonalizationScope.User)]
        public string Connections_User { get; set; }

        [Personalizable(PersonalizationScope.User)]
        public string CustomBaseMapUrl_User { get; set; }

        /// <summary>
        /// When the backing field is null, the current shared configuration is copied into it and
        /// cached. From then on it returns that copy until the property is assigned.
        /// </summary>
        [Personalizable(PersonalizationScope.User)]
        public string RibbonConfiguration_User
        {
            get
            {
                if (ribbonConfiguration_User == null)
                {
                    ribbonConfiguration_User = RibbonConfiguration;
                }
                return ribbonConfiguration_User;
            }
            set { ribbonConfiguration_User = value; }
        }

        /// <summary>
        /// An empty user value falls back to the shared RibbonXml, and that copy is cached in the
        /// backing field.
        /// </summary>
        [Personalizable(PersonalizationScope.User)]
        public string RibbonXml_User
        {
            get
            {
                if (string.IsNullOrEmpty(ribbonXml_User))
                {
                    ribbonXml_User = RibbonXml;
                }
                return ribbonXml_User;
            }
            set { ribbonXml_User = value; }
        }

        /// <summary>
        /// An empty user value takes the shared ExtensionBehaviors, which itself falls back to the
        /// defaults.
        /// </summary>
        [Personalizable(PersonalizationScope.User)]
        public string ExtensionBehaviors_User
        {
            get
            {
                if (string.IsNullOrEmpty(extensionBehaviors_User))
                {
                    extensionBehaviors_User = ExtensionBehaviors;
                }
                return extensionBehaviors_User;
            }
            set { extensionBehaviors_User = value; }
        }

        [Personalizable(PersonalizationScope.User)]
        public string MapWebPartStartupOptions_User { get; set; }

        [Personalizable(PersonalizationScope.User)]
        public string CustomExtensions_User { get; set; }

        [Personalizable(PersonalizationScope.User)]
        public string ToolsConfiguration_User { get; set; }

        [Personalizable(PersonalizationScope.Shared)]
        public string PrintConfiguration { get; set; }

        [Personalizable(PersonalizationScope.User)]
        public string PrintConfiguration_User { get; set; }

        #endregion

        #region Ribbon
        /// <summary>
        /// Builds the map's contextual tab XML and registers it with the page ribbon. Returns false
        /// when the XML cannot be loaded or processed, or when view-mode filtering removes every
        /// tab. In edit mode, extension controls are made configurable instead of being filtered.
        /// The out list is null unless edit mode fills it.
        /// </summary>
        private bool addContextualTab(List<RibbonControl> allowedControls, out List<string> additionalConfigurationCommands)
        {
            additionalConfigurationCommands = null;
            var ribbon = SPRibbon.GetCurrent(Page);
            var xmlDoc = new XmlDocument();
            var ribbonConfig = GetConfiguredRibbonXml();
            if (string.IsNullOrEmpty(ribbonConfig))
            {
                ribbonConfig = RibbonBuilder.GetRibbonConfigurationXmlWithAllSystemCommands();
            }
            // Any failure while loading, building the base-maps gallery or making URLs
            // site-relative returns false, so no startup script is registered.
            try
            {
                xmlDoc.LoadXml(ribbonConfig);
                RibbonBuilder.BuildBaseMapsGallery(xmlDoc);
                RibbonBuilder.ProcessRibbonXmlForSiteRelativeUrls(xmlDoc, SPContext.Current.Web.ServerRelativeUrl);
            }
            catch
            {
                return false;
            }
            var componentId = SPRibbon.GetWebPartPageComponentId(this);
            // The root Id, ContextualGroupId and Command are prefixed with the component id, so
            // component C and Id "Ribbon.X" give "C_Ribbon.X". This keeps several map parts' tabs
            // apart.
            xmlDoc.DocumentElement.Attributes["Id"].Value = string.Format(
                 "{0}_{1}",
                 componentId,
                 xmlDoc.DocumentElement.Attributes["Id"].Value);
            xmlDoc.DocumentElement.Attributes["ContextualGroupId"].Value = string.Format(
                "{0}_{1}",
                componentId,
                xmlDoc.DocumentElement.Attributes["ContextualGroupId"].Value);
            xmlDoc.DocumentElement.Attributes["Title"].Value = Strings.MapWebPartRibbonTitle;
            xmlDoc.DocumentElement.Attributes["Command"].Value = string.Format(
                "{0}_{1}",
                componentId,
                xmlDoc.DocumentElement.Attributes["Command"].Value);

            List<string> rootNames = null;
            // In view mode only the allowed controls remain. rootNames receives the names the
            // initial-tab check below relies on.
            if (!isEditMode)
            {
                RibbonBuilder.FilterRibbonBasedOnAllowedCandidates(xmlDoc, allowedControls, ribbon != null ? ribbon.ActiveTabId : null, componentId, out rootNames);
                var hasTabs = xmlDoc.DocumentElement.ChildNodes.Count > 0;
                if (!hasTabs)
                {
                    return false;
                }
            }
            else
            {
                additionalConfigurationCommands = RibbonBuilder.MakeExtensionControlsConfigurableInEditMode(xmlDoc,SPRibbon.GetWebPartPageComponentId(this));
            }
            // If the ribbon's active tab is an ESRI tab that filtering removed, the first
            // remaining root is made available and set as the initial tab. rootNames is set here
            // because this branch runs only in view mode.
            if (!isEditMode && ribbon != null && !string.IsNullOrEmpty(ribbon.ActiveTabId))
            {
                if (ribbon.ActiveTabId.StartsWith("ESRI", StringComparison.Ordinal))
                {
                    if (rootNames == null || !rootNames.Contains(ribbon.ActiveTabId))
                    {
                        if (rootNames.Count > 0)
                        {
                            ribbon.MakeTabAvailable(rootNames[0]);
                            ribbon.SetInitialTabId(rootNames[0], string.Empty);
                        }
                    }

                }
            }
            // The contextual tab is handed to the ribbon before the same XmlDocument is reloaded
            // with the template XML below.
            if (ribbon != null)
            {
                ribbon.RegisterDataExtension(
                    xmlDoc.FirstChild,
                    "Ribbon.ContextualTabs._children");
            }
            // LoadXml replaces the document's content. Each element child of the template root is
            // registered separately; text and comment nodes are skipped.
            var templatesXml = RibbonBuilder.GetRibbonTemplateXml();
            xmlDoc.LoadXml(templatesXml);
            if (ribbon != null && xmlDoc.FirstChild != null && xmlDoc.HasChildNodes)
            {

                foreach (XmlNode node in xmlDoc.FirstChild.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        ribbon.RegisterDataExtension(
                           node,
                            "Ribbon.Templates._children");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Recreated on every read of WebPartContextualInfo; generateRibbonTabs adds tabs to it, so
        /// it must be assigned before that call.
        /// </summary>
        private WebPartContextualInfo info;
        /// <summary>
        /// In view mode returns null, so no contextual group appears, when there is no ribbon
        /// configuration, it fails to deserialize, or no control in it is allowed. In edit mode the
        /// group is always built. The group id and enable command are derived from the component
        /// id.
        /// </summary>
        public WebPartContextualInfo WebPartContextualInfo
        {
            get
            {
                if (!isEditMode)
                {
                    string ribbonConfig = string.Empty;
                    if (WebPartManager != null && WebPartManager.Personalization.Scope == PersonalizationScope.User &&
                        RibbonConfiguration_User != null && RibbonConfiguration_User.Length > 2)
                    {
                        ribbonConfig = RibbonConfiguration_User;
                    }
                    else
                    {
                        ribbonConfig = RibbonConfiguration;
                    }
                    if(string.IsNullOrEmpty(ribbonConfig))
                    {
                        return null;
                    }
                    var tabs = JsonSerializer.Deserialize<List<ESRI.ArcGIS.Mapping.Core.RibbonControl>>(ribbonConfig);
                    if (tabs != null)
                    {
                        if(tabs.FirstOrDefault(r=>r.IsAllowed)==null)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                var componentId = SPRibbon.GetWebPartPageComponentId(this);
                info = new WebPartContextualInfo();
                var contextualGroup = new WebPartRibbonContextualGroup
                    {
                        Id = string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon", componentId),
                        Command =
                            string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.EnableContextualGroup", componentId),
                        VisibilityContext = "ArcGISMapping.ArcGISMappingVisibilityContext"
                    };
                info.ContextualGroups.Add(contextualGroup);
                info.PageComponentId = componentId;

                // Stored ribbon XML is migrated against the current full-command XML and written
                // back to the property.
                if (!string.IsNullOrEmpty(RibbonXml))
                {
                    RibbonXml = MigrationHelper.MigrateRibbon(
                        RibbonXml,
                        getRibbonConfigurationWithAllSystemCommands(),
                        componentId,
                        isEditMode);
                }

                // If the user backing value is empty, the getter returns the already migrated
                // RibbonXml, so the user property ends up holding a second migration of that
                // shared copy.
                if (!string.IsNullOrEmpty(RibbonXml_User))
                {
                    RibbonXml_User = MigrationHelper.MigrateRibbon(
                        RibbonXml_User,
                        getRibbonConfigurationWithAllSystemCommands(),
                        componentId,
                        isEditMode);
                }

                generateRibbonTabs(componentId);

                return info;
            }
        }

        /// <summary>
        /// Adds one ribbon tab entry for each tab parsed from the configured XML. In edit mode it
        /// also adds the configuration tab when at least one extension behavior exists. It writes
        /// into the info instance created by WebPartContextualInfo.
        /// </summary>
        private void generateRibbonTabs(string componentId)
        {

            var ribbonConfigurationXmlWithAllCommands = GetConfiguredRibbonXml();
            var rbc = RibbonBuilder.BuildRibbonConfigurationFromRibbonXml(ribbonConfigurationXmlWithAllCommands, SPRibbon.GetWebPartPageComponentId(this));
            if (rbc != null && rbc.Tabs != null)
            {
                foreach (var tab in rbc.Tabs)
                {
                    var wpTab = new WebPartRibbonTab()
                    {
                        Id = tab.Id,
                        VisibilityContext = "ArcGISMapping.Tab.ArcGISMapWebPartVisibilityContext"
                    };
                    info.Tabs.Add(wpTab);
                }
            }

            /*----------For Configuration Tab----------*/
            if (isEditMode)
            {
                var exts = getExtensionBehaviors();
                if (exts != null && exts.Count() > 0)
                {
                    var wpTab = new WebPartRibbonTab()
                    {
                        Id = string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.ConfigurationTab", componentId),
                        VisibilityContext = "ArcGISMapping.Tab.ArcGISMapWebPartVisibilityContext"
                    };
                    info.Tabs.Add(wpTab);
                }
            }
        }

        /// <summary>
        /// In user scope it returns RibbonXml_User, which falls back to RibbonXml. Otherwise it
        /// returns RibbonXml. Either way, an empty result is replaced by the cached full-command
        /// XML.
        /// </summary>
        internal string GetConfiguredRibbonXml()
        {
            if (WebPartManager != null && WebPartManager.Personalization.Scope == PersonalizationScope.User)
            {
                if (string.IsNullOrEmpty(RibbonXml_User))
                {
                    return getRibbonConfigurationWithAllSystemCommands();
                }
                return RibbonXml_User;
            }
            if(string.IsNullOrEmpty(RibbonXml))
            {
                return getRibbonConfigurationWithAllSystemCommands();
            }
            return RibbonXml;
        }

        /// <summary>
        /// Deserialized once per instance; later changes to the behavior properties in the same
        /// request are not seen here.
        /// </summary>
        IEnumerable<ExtensionBehavior> exts;
        private IEnumerable<ExtensionBehavior> getExtensionBehaviors()
        {
            if (exts == null)
            {
                string currentExtensionBehaviors = null;
                // The same rule as elsewhere: a user value of two characters or fewer, such as
                // "[]", yields to the shared value.
                if (WebPartManager != null && WebPartManager.Personalization.Scope == PersonalizationScope.User
                    && ExtensionBehaviors_User != null && ExtensionBehaviors_User.Length > 2)
                {
                    currentExtensionBehaviors = ExtensionBehaviors_User;
                }
                else
                {
                    currentExtensionBehaviors = ExtensionBehaviors;
                }
                exts = JsonSerializer.Deserialize<IEnumerable<ExtensionBehavior>>(currentExtensionBehaviors);
            }
            return exts;
        }

        /// <summary>
        /// Built once from the component id at the first call and then reused for this instance.
        /// </summary>
        string _completeConfig;
        private string getRibbonConfigurationWithAllSystemCommands()
        {
            if (string.IsNullOrEmpty(_completeConfig))
            { 
                _completeConfig = RibbonBuilder.GetRibbonConfigurationWithAllSystemCommands(SPRibbon.GetWebPartPageComponentId(this)).ToRibbonXml(false);
            }
            return _completeConfig;
        }
        #endregion

        #region Data Connection
        /// <summary>
        /// Several providers may connect. Each provider is asked for its table, and the callback
        /// appends the result to _dataTableViews for OnPreRender.
        /// </summary>
        [ConnectionConsumer("Table", "MapWebPartTableConsumer", typeof(MapWebPartConsumerConnectionPoint), AllowsMultipleConnections = true)]
        public void SetConnectionInterface(IWebPartTable tableProvider)
        {
            if (tableProvider != null)
            {
                tableProvider.GetTableData(onGetTableData);
            }
        }

        /// <summary>
        /// Only DataView results are collected; any other object type is ignored.
        /// </summary>
        void onGetTableData(object tableData)
        {
            var dataView = tableData as DataView;
            if (dataView != null)
            {
                _dataTableViews.Add(dataView);
            }
        }
        #endregion
        
        #region Silverlight
        /// <summary>
        /// Collects everything the Silverlight application reads at startup into
        /// InitializationData: site, root and web-application URLs, titles, SharePoint version, and
        /// library file paths. It also adds configuration-store values, allowed ribbon commands,
        /// extension commands, personalized settings, edit-mode field IDs, the theme URL, and
        /// default ribbon and print configurations.
        /// </summary>
        private void initializeSilverlightComponent(string allowedControlsJson)
        {
            var siteUrl = SPContext.Current.Web.Url;
            var rootSiteUrl = SPContext.Current.Site.RootWeb.Url;
            var webappUrl = SharepointUtils.GetWebAppUrlOfCurrentSite();
            SilverlightControlHost.InitializationData.Add("SiteUrl", siteUrl);
            SilverlightControlHost.InitializationData.Add("Title", Title);
            SilverlightControlHost.InitializationData.Add("RootSiteUrl", rootSiteUrl);
            SilverlightControlHost.InitializationData.Add("WebApplicationUrl", webappUrl);
            SilverlightControlHost.InitializationData.Add("SiteName", SPContext.Current.Web.Title);

            SilverlightControlHost.InitializationData.Add("IsEditMode", isEditMode.ToString());

            SilverlightControlHost.InitializationData.Add("SharePointServerVersion", SharepointUtils.GetInstalledSharePointVersion().ToString());
            // The print layout and startup configuration, layout and tools files are resolved by
            // name from their document libraries.
            SilverlightControlHost.InitializationData.Add(
               "PrintLayoutFileUrl",
               ListHelperUtility.GetFilePath("Basic.xaml", "Esri Maps Printing Files"));
            SilverlightControlHost.InitializationData.Add(
                "PrintPreviewDocumentLibraryUrl",
                PrintingDocumentsListHelper.GetLibraryUrl());
            SilverlightControlHost.InitializationData.Add(
                "StartupConfigurationFileUrl",
                ListHelperUtility.GetFilePath(ListConstants.MAP_DOCUMENT_NAME, "Esri Maps Configuration Files"));
            SilverlightControlHost.InitializationData.Add(
                "StartupLayoutFileUrl",
                ListHelperUtility.GetFilePath(ListConstants.DEFAULT_LAYOUT_DOCUMENT_NAME, "Esri Maps Configuration Files"));

            SilverlightControlHost.InitializationData.Add(
                "StartupToolsConfigurationFileUrl",
                ListHelperUtility.GetFilePath(ListConstants.DEFAULT_TOOLS_DOCUMENT_NAME, "Esri Maps Configuration Files"));
            addConfigurationStoreData(SPContext.Current.Site.RootWeb);

            // Only the IDs of allowed controls are passed. For example, [{ID:"A", IsAllowed:true},
            // {ID:"B", IsAllowed:false}] yields ["A"].
            if (!string.IsNullOrEmpty(allowedControlsJson))
            {
                IEnumerable<RibbonControl> tabs = JsonSerializer.Deserialize<IEnumerable<RibbonControl>>(allowedControlsJson);
                var ribbonIds = new List<string>();
                if (tabs != null)
                {
                    foreach (RibbonControl t in tabs)
                    {
                        if (t.IsAllowed)
                        {
                            ribbonIds.Add(t.ID);
                        }
                    }
                }
                SilverlightControlHost.InitializationData.Add("AllowedCommandsInRibbon", JsonSerializer.Serialize<List<string>>(ribbonIds));
            }
            addExtensionTabsGroupsAndCommands();

            // When nothing is personalized, every connection from the root web is listed. A
            // SharePoint connection for the current site, named "<siteUrl> (SharePoint)", is
            // inserted first unless an existing SharePoint connection's URL is a case-insensitive
            // prefix of the site URL. This value is XML-serialized, unlike the JSON values around
            // it. If the list is null, an empty string is sent.
            var connections = getInitializationData(Connections, Connections_User);
            if (string.IsNullOrEmpty(connections))
            {
                var conns=ConnectionsListHelper.GetAllConnections(SPContext.Current.Site.RootWeb);
                if (conns != null)
                {
                    if (conns.FirstOrDefault(c => (c.ConnectionType == ConnectionType.SharePoint) && siteUrl.StartsWith(c.Url, StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        conns.Insert(0, new Connection(){ConnectionType=ConnectionType.SharePoint, Name=string.Format("{0} (SharePoint)", siteUrl), Url = siteUrl});
                    }

                    connections = XmlSerializer.Serialize<List<Connection>>( conns);
                }
            }

            SilverlightControlHost.InitializationData.Add("PersonalizedConnections", connections);            
            // Each personalized setting below goes through getInitializationData, so each is the
            // user value, the shared value, or an empty string.
            var mapConfiguration = getInitializationData(MapConfiguration, MapConfiguration_User);
            SilverlightControlHost.InitializationData.Add("PersonalizedMapConfiguration", mapConfiguration);
            
            var customBasemapUrl = getInitializationData(CustomBaseMapUrl, CustomBaseMapUrl_User);
            SilverlightControlHost.InitializationData.Add("PersonalizedCustomBaseMapUrl", customBasemapUrl);
            
            var mapWebPartStartupOptions = getInitializationData(MapWebPartStartupOptions, MapWebPartStartupOptions_User);
            SilverlightControlHost.InitializationData.Add("MapWebPartStartupOptions", mapWebPartStartupOptions);
            var extensionBehaviors = getInitializationData(ExtensionBehaviors, ExtensionBehaviors_User);
            SilverlightControlHost.InitializationData.Add("ExtensionBehaviors", extensionBehaviors);
            
            var tools = getInitializationData(ToolsConfiguration, ToolsConfiguration_User);
            SilverlightControlHost.InitializationData.Add("PersonalizedToolsConfiguration", tools);

            var extensions = getInitializationData(CustomExtensions, CustomExtensions_User);
            SilverlightControlHost.InitializationData.Add("CustomExtensions", extensions);

            // In edit mode the Silverlight application receives the client IDs of the editor
            // part's fields, for example "{editorClientId}_RibbonXml". Each is an empty string
            // when no editor part exists.
            if (isEditMode)
            {
                SilverlightControlHost.InitializationData.Add("MapConfigurationControlClientId", mapToolPart != null ? string.Format("{0}_MapConfiguration", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("ProxyUrlClientId", mapToolPart != null ? string.Format("{0}_ProxyUrl", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("ConnectionsControlClientId", mapToolPart != null ? string.Format("{0}_Connections", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("CustomBaseMapUrlControlClientId", mapToolPart != null ? string.Format("{0}_CustomBaseMapUrl", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("MapWebPartStartupOptionsControlClientId", mapToolPart != null ? string.Format("{0}_MapWebPartStartupOptions", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("CustomExtensionsConfigControlClientId", mapToolPart != null ? string.Format("{0}_CustomExtensionsConfig", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("ExtensionBehaviorsHiddenFieldClientId", mapToolPart != null ? string.Format("{0}_ExtensionBehaviors", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("RibbonConfigurationHiddenFieldClientId", mapToolPart != null ? string.Format("{0}_RibbonConfiguration", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("RibbonXmlHiddenFieldClientId", mapToolPart != null ? string.Format("{0}_RibbonXml", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("ToolsConfigurationControlClientId", mapToolPart != null ? string.Format("{0}_ToolsConfiguration", mapToolPart.ClientID) : string.Empty);
                SilverlightControlHost.InitializationData.Add("PrintConfigurationHiddenFieldClientId", mapToolPart != null ? string.Format("{0}_PrintConfiguration", mapToolPart.ClientID) : string.Empty);

            }
            SilverlightControlHost.InitializationData.Add("WebPartComponentId", SPRibbon.GetWebPartPageComponentId(this));
            var extensionAssemblyFileNames = ExtensionsSharedDocumentsListHelper.GetExtensionAssemblieNames(SPContext.Current.Site.RootWeb);
            if (extensionAssemblyFileNames != null)
            {
                SilverlightControlHost.InitializationData.Add("ExtensionAssemblyFileNames", JsonSerializer.Serialize<List<string>>(extensionAssemblyFileNames));
            }
            // The theme path is appended directly to the root site URL.
            var currentThemeUrl = ThmxTheme.GetThemeUrlForWeb(SPContext.Current.Web);
            if (!string.IsNullOrEmpty(currentThemeUrl))
            {
                SilverlightControlHost.InitializationData.Add("SiteThemeUrl", string.Format("{0}{1}", rootSiteUrl, currentThemeUrl));
            }

            var defaultRibbonXml = string.Empty;
            var componentId = SPRibbon.GetWebPartPageComponentId(this);


            {
                // The default ribbon configuration comes from the configured XML, or from all
                // system commands when that XML does not parse into a configuration. It is sent as
                // JSON.
                var rbc = RibbonBuilder.BuildRibbonConfigurationFromRibbonXml(GetConfiguredRibbonXml(), componentId);
                if (rbc == null)
                {
                    rbc = RibbonBuilder.GetRibbonConfigurationWithAllSystemCommands(componentId);
                }
                if (rbc != null)
                {


                    defaultRibbonXml = JsonSerializer.Serialize<ESRI.ArcGIS.Mapping.Core.RibbonConfiguration>(rbc);
                    SilverlightControlHost.InitializationData.Add("DefaultRibbonConfiguration", defaultRibbonXml);
                }
            }
            /*Print*/
            var printConfiguration = getInitializationData(PrintConfiguration, PrintConfiguration_User);
            SilverlightControlHost.InitializationData.Add("PrintConfiguration", printConfiguration);

            
            
        }

        /// <summary>
        /// Picks the user value only in user scope when it is longer than two characters; otherwise
        /// the shared value; otherwise an empty string. For example, with user "[]" and shared "x"
        /// the result is "x"; with user "abc" it is "abc"; with both null it is "".
        /// </summary>
        private string getInitializationData(string sharedInitializationData, string userInitializationData)
        {
            string configuration = null;
            if (WebPartManager != null && WebPartManager.Personalization.Scope == PersonalizationScope.User &&
                userInitializationData != null && userInitializationData.Length > 2)
            {
                configuration = userInitializationData;
            }
            else if (sharedInitializationData != null)
            {
                configuration = sharedInitializationData;
            }
            configuration = configuration == null ? string.Empty : configuration;
            return configuration;
        }

        /// <summary>
        /// Reads four settings by title from the configuration settings list. First throws when a
        /// title is missing, so that setting and any read after it stay null; the exception is
        /// swallowed. A null cell becomes "", and a non-string value becomes null through the as
        /// cast. Base maps and locators are read separately and serialized with the four settings.
        /// </summary>
        private void addConfigurationStoreData(SPWeb web)
        {
            string geomService = null, bingMapsAppId = null, arcGisProxy = null, arcGisConnection = null;
            try
            {
                var set = web.Lists[ListConstants.ConfigurationSettingList];
                var item = set.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "GeometryService"));
                geomService = (item[ListConstants.ConfigurationSettingList_Value] ?? "") as string;

                item = set.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "BingKey"));
                bingMapsAppId = (item[ListConstants.ConfigurationSettingList_Value] ?? "") as string;

                item = set.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "ArcGISProxy"));
                arcGisProxy = (item[ListConstants.ConfigurationSettingList_Value] ?? "") as string;

                item = set.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "ArcGISConnection"));
                arcGisConnection = (item[ListConstants.ConfigurationSettingList_Value] ?? "") as string;
            }
            catch
            {
            }

            var config = new ConfigurationStore { BaseMaps = BaseMapsConfigListHelper.GetBaseMaps(web), GeometryService = geomService, Locators = LocatorsConfigListHelper.GetAvailableLocators(web), BingMapsAppId = bingMapsAppId, ArcGISProxy = arcGisProxy, ArcGISConnection = arcGisConnection };
            SilverlightControlHost.InitializationData.Add("ConfigurationStore", JsonSerializer.Serialize<ConfigurationStore>(config));
        }

        #region Extension/Control
        /// <summary>
        /// A tab or group whose id, after removing the component id and leading underscores, is a
        /// GUID gets a container command "&lt;id&gt;.Command". Controls whose CommandValueId
        /// contains "IsCustomCommand=true" become extension commands with a
        /// "Tab-&gt;Group-&gt;Control" title path. Nothing is added when the XML yields no tabs.
        /// </summary>
        private void addExtensionTabsGroupsAndCommands()
        {
            var componentId = SPRibbon.GetWebPartPageComponentId(this);
            var rbc = RibbonBuilder.BuildRibbonConfigurationFromRibbonXml(GetConfiguredRibbonXml(), componentId);
            if (rbc != null && rbc.Tabs != null)
            {
                var extensionCommands = new List<ExtensionCommand>();
                var containerCommands = new List<string>();
                foreach (var tab in rbc.Tabs)
                {
                    if (SharepointUtils.isGUID(tab.Id.Replace(componentId, "").TrimStart(new char[] { '_' })))
                    {
                        containerCommands.Add(string.Format("{0}.Command", tab.Id));
                    }
                    if (tab.Groups != null)
                    {
                        foreach (var group in tab.Groups)
                        {
                            if (SharepointUtils.isGUID(group.Id.Replace(componentId, "").TrimStart(new char[] { '_' })))
                            {
                                containerCommands.Add(string.Format("{0}.Command", group.Id));
                            }
                            if (group.Controls != null)
                            {
                                foreach (var control in group.Controls)
                                {
                                    if (!string.IsNullOrEmpty(control.CommandValueId) && control.CommandValueId.Contains("IsCustomCommand=true"))
                                    {
                                        extensionCommands.Add(new ExtensionCommand()
                                        {
                                            ControlId = control.ID,
                                            Title = control.Title,
                                            CommandValueId = control.CommandValueId,
                                            Command = control.Command,
                                            QueryCommand = control.QueryCommand,
                                            Path = tab.Title + "->" + group.Title + "->" + control.Title
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                SilverlightControlHost.InitializationData.Add("ContainerCommands", JsonSerializer.Serialize<List<string>>(containerCommands));
                SilverlightControlHost.InitializationData.Add("ExtensionCommands", JsonSerializer.Serialize<List<ExtensionCommand>>(extensionCommands));
            }
        }

        /// <summary>
        /// Builds the default behavior list: a single enabled Identify behavior. Its Command is its
        /// BehaviorId followed by ".Command", the same pattern used for container commands.
        /// </summary>
        private static string getDefaultExtensionBehaviorsJson()
        {

            List<ExtensionBehavior> behaviors = new List<ExtensionBehavior>();
            behaviors.Add(new ExtensionBehavior()
            {
                BehaviorId = "6d7493cb-beab-4dc6-ad43-8d6dc87ade35",
                Command = "6d7493cb-beab-4dc6-ad43-8d6dc87ade35.Command",
                CommandValueId = "Type=ESRI.ArcGIS.Mapping.Identify.IdentifyBehavior;Assembly=ESRI.ArcGIS.Mapping.Identify;IsCustomBehavior=true",
                IsEnabled = true,
                Title = "Identify"
            });
            return JsonSerializer.Serialize<List<ExtensionBehavior>>(behaviors);
        }

        /// <summary>
        /// Returns null until the part has a Page and ClientID, because the control ids depend on
        /// the ribbon component id.
        /// </summary>
        private string getDefaultRuntimeRibbonControlsJson()
        {
            if (Page == null || ClientID == null)
            {
                return null;
            }
            var webPartComponentId = SPRibbon.GetWebPartPageComponentId(this);

            var controls = getDefaultRibbonControls(webPartComponentId);
            return JsonSerializer.Serialize<List<RibbonControl>>(controls);

        }

        /// <summary>
        /// All eleven default controls are allowed, and each id is prefixed with the component id
        /// so it matches the prefixed ribbon XML.
        /// </summary>
        private static List<RibbonControl> getDefaultRibbonControls(string componentId)
        {
            var ribbonControls = new List<RibbonControl>()
                                     {
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.Controls.BaseMapsFlyout", componentId)){IsAllowed = true},
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.MapContents", componentId)){IsAllowed = true},

                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.RefreshLayer", componentId)){IsAllowed = true},
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.ShowAttributesDisplay", componentId)){IsAllowed = true},
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ViewLayerGroup.ZoomToAll", componentId)){IsAllowed = true},

                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.SelectAll", componentId)){IsAllowed = true},
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.ClearSelection", componentId)){IsAllowed = true},
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.SelectByDraw", componentId)){IsAllowed = true},
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.ZoomToSelection", componentId)){IsAllowed = true},
                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.ExportSelection", componentId)){IsAllowed = true},

                                         new RibbonControl(string.Format("{0}_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.FindNearby", componentId)){IsAllowed = true},
                                     };
            return ribbonControls;
        }

        #endregion

        /// <summary>
        /// Reads every row of the underlying table, so the view's row filter and sort order do not
        /// affect the layer data.
        /// </summary>
        private IEnumerable<Dictionary<string,object>> convertDataViewToDictionaryCollection(DataView dataTableView)
        {
            if (dataTableView == null || dataTableView.Table == null)
            {
                return null;
            }
            var rows = new List<Dictionary<string, object>>();
            foreach(DataRow row in dataTableView.Table.Rows)
            {
                rows.Add(convertDataRowToDictionary(row));
            }
            return rows;
        }

        /// <summary>
        /// A column whose value cannot be read, or is null, is left out of that row's dictionary;
        /// DBNull values are kept.
        /// </summary>
        private Dictionary<string, object> convertDataRowToDictionary(DataRow row)
        {
            if (row == null || row.Table == null)
            {
                return null;
            }
            var arrRow = new Dictionary<string, object>();
            foreach (DataColumn col in row.Table.Columns)
            {
                object value = null;
                try
                {
                    value = row[col];
                }
                catch
                {
                }
                if (value != null)
                {
                    arrRow.Add(col.ColumnName, value);
                }
            }
            return arrRow;
        }

        /// <summary>
        /// Each column becomes a field whose name and display name are both the column name.
        /// </summary>
        private static Collection<FieldInfo> getSchemaForDataTable(DataView dataTableView)
        {
            if (dataTableView == null)
            {
                return null;
            }
            return getSchemaForDataTable(dataTableView.Table);
        }
        private static Collection<FieldInfo> getSchemaForDataTable(DataTable dataTable)
        {
            if (dataTable == null)
            {
                return null;
            }
            var schema = new Collection<FieldInfo>();
            foreach (DataColumn col in dataTable.Columns)
            {
                schema.Add(new FieldInfo() {Name = col.ColumnName, DisplayName = col.ColumnName, FieldType = mapFieldType(col.DataType)});
            }
            return schema;
        }

        /// <summary>
        /// Double and Single map to Double; Int16, Int32 and Int64 map to Integer. Every other
        /// type, including String and Decimal or a null type, maps to Unknown.
        /// </summary>
        private static FieldType mapFieldType(Type type)
        {
            var result = FieldType.Unknown;
            var typeName = type != null ? type.FullName : null;
            if (typeName == "System.Double" || typeName == "System.Single" || typeName == "System.Float")
            {
                return FieldType.Double;
            }
            else if (typeName == "System.Int32" || typeName == "System.Int16" || typeName == "System.Int64")
            {
                return FieldType.Integer;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Replaces all child controls with the exception's message and stack trace.
        /// </summary>
        protected void ShowErrorMessage(Exception ex)
        {
            var lt = new Literal();
            lt.Text = string.Format("{0}\n{1}", ex.Message, ex.StackTrace);
            Controls.Clear();
            Controls.Add(lt);

        }

        /// <summary>
        /// False when the page has no ScriptManager.
        /// </summary>
        private bool IsAsyncPostBack
        {
            get
            {
                var current = ScriptManager.GetCurrent(Page);
                return current != null && current.IsInAsyncPostBack;
            }
        }

       
    }
}
