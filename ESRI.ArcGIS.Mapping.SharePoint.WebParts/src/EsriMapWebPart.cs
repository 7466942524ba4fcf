/*
 * Hosts an ArcGIS map page in an iframe and connects it to other SharePoint web parts, as a row or
 * table provider and as a parameters consumer. OnInit reads the connections stored for the page
 * and sets the connectivity flags and the consumer column name. CreateChildControls builds a
 * hidden postback button, two hidden fields and the iframe. OnPreRender then emits the
 * UpdatePanelPostback script, the configuration hidden field and the iframe URL, which carries the
 * client IDs of those controls so the map page can write into them. On postback, GetTable turns
 * the features JSON that the script left in the provider field into a DataTable whose columns come
 * from the connected layer's fields in Configuration. A parameter value received as consumer is
 * written to the consumer field during rendering.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Security;
using System.Diagnostics;
using System.Web.UI.WebControls;
namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{ 
    /// <summary>
    /// WebParts is the heart of building SharePoint sites - just as TemplateControl is the heart of an ASP.NET application. 
    /// This is a control-based web part.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class EsriMapWebPart : System.Web.UI.WebControls.WebParts.WebPart, IEsriMapWebPart, IWebPartRow, IWebPartTable
    {
        /// <summary>
        /// Key for the script block registered in OnPreRender; ClientScriptManager ignores a second
        /// registration with the same type and key, so the page gets one UpdatePanelPostback
        /// function.
        /// </summary>
        private const string webPartConnectivityScriptKey = "webPartConnectivityScript";
        /// <summary>
        /// Format arguments: {0} is the hidden postback button's client ID and {1} the provider
        /// hidden field's client ID; doubled braces are String.Format escapes that become single
        /// JavaScript braces. The script stores the data in the field, then clicks the button, so
        /// the postback runs through the UpdatePanel that holds the button.
        /// </summary>
        private const string EmbeddedScriptFormat = 
            "<script language=javascript>function UpdatePanelPostback(data)" +
            "{{ var field = document.getElementById('{1}'); if(field != null) {{ field.value = data; }}; " +
            "var btn = document.getElementById('{0}'); if(btn != null) {{ btn.click(); }}; }}</script> ";
        /// <summary>
        /// Used when no hive prefix exists and no UpdatePanel is built; it stores the data the same
        /// way, then raises a full-page postback through __doPostBack with the button's ID.
        /// </summary>
        private const string EmbeddedScriptFormatFullPagePostback =
            "<script language=javascript>function UpdatePanelPostback(data)" +
            "{{ var field = document.getElementById('{1}'); if(field != null) {{ field.value = data; }}; " +
            "__doPostBack('{0}','') }}</script> ";
      
        /// <summary>
        /// Represent postback button which triggers the update panel
        /// </summary>
        private Button postbackBtn;
        /// <summary>
        /// Contains serialized provider row
        /// </summary>
        private HiddenField webPartConnectivityProviderParams;
        /// <summary>
        /// Contains serialized consumer parameters
        /// </summary>
        private HiddenField webPartConnectivityConsumerParams;
        /// <summary>
        /// Keeps the prefix of the current site - if _layouts are used hive is null, otherwise it is match the hive for the current site ("14" or "15").
        /// </summary>
        private string hive;
        /// <summary>
        /// Iframe which contains Arcgis map.
        /// </summary>
        private HtmlGenericControl EsriMapsIFrame;
        /// <summary>
        /// Tells whether the Esri map works as provider of the row
        /// </summary>
        private bool isRowProvider = false;
        /// <summary>
        /// Tells whether the Esri map is connected with some other web part (in consumer or provider role)
        /// </summary>
        private bool IsConnectivitySet = false;
        /// <summary>
        /// Editor tool part.
        /// </summary>
        private EsriMapWebPartEditorPart esriMapToolPart;
        #region connectivity 
        /// <summary>
        /// Shared-scope setting holding URL-encoded JSON; GetWebPartConnectivityConfiguration and
        /// ConstructTableFromConfig read it, and OnPreRender passes it to the map page.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        public string Configuration { get; set; }
        
        /// <summary>
        /// User-scope variant; getInitializationData prefers it only in user personalization scope
        /// and only when it is longer than two characters.
        /// </summary>
        [Personalizable(PersonalizationScope.User)]
        public string Configuration_User { get; set; }

        /// <summary>
        /// It is being used for reading on the server site a row from the JSON configuration.
        /// </summary>
        public DataTable _table;

        /// <summary>
        /// JavaScriptSerializer.DeserializeObject yields Dictionary&lt;string, object&gt; for JSON
        /// objects and object[] for arrays, which the casts below rely on.
        /// </summary>
        private JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// Reads the part of the JSON configuration corresponding to the properties of the selected layer.
        /// </summary>
        /// <param name="Configuration"></param>
        /// <returns></returns>
        private Dictionary<string, object> GetWebPartConnectivityConfiguration(string Configuration)
        {
            // Stays null when no known format or no WebPartConnectivityBehavior entry matches,
            // which callers read as "no connectivity".
            Dictionary<string, object> connectedLayerConfig = null;
            try
            {
                // A null configuration skips both branches and returns null.
                if (Configuration != null)
                {
                    // Two formats are read: a full application config whose "app-config" value is
                    // itself a JSON string, and a flat config with a
                    // WebPartConnectivitySelectedLayer object.
                    if (Configuration.Contains("app-config"))
                    {
                        // The stored text is URL-encoded, so it is decoded before parsing.
                        object configurationObj = serializer.DeserializeObject(HttpUtility.UrlDecode(Configuration));
                        if (configurationObj != null)
                        {
                            Dictionary<string, object> configurationValues = configurationObj as Dictionary<string, object>;
                          
                            if (configurationValues.ContainsKey("app-config"))
                            {
                                // The "app-config" value is a JSON string, so it is parsed a
                                // second time to reach its object.
                                Dictionary<string, object> appConfig = serializer.DeserializeObject(configurationValues["app-config"] as string) as Dictionary<string, object>;

                                //get the behavior part
                                if (appConfig != null && appConfig.ContainsKey("behavior") && appConfig["behavior"] != null)
                                {
                                    // "behavior" is a JSON array of behavior objects.
                                    object[] behaviors = appConfig["behavior"] as object[];

                                    //find webpartconnectivity behavior
                                    foreach (Dictionary<string, object> behavior in behaviors)
                                    {
                                        // The indexer throws when a behavior has no "name" key,
                                        // which also ends in the catch and a null result.
                                        if (behavior["name"] != null)
                                        {
                                            string behaviorName = behavior["name"] as string;
                                            
                                            // Exact, case-sensitive match; the first matching
                                            // behavior whose settings is an object ends the
                                            // search.
                                            if (String.Equals(behaviorName, "WebPartConnectivityBehavior") && behavior.ContainsKey("settings"))
                                            {
                                                //get the part of the JSON configuration corresponding to the properties of the selected layer
                                                Dictionary<string, object> valuesPart = behavior["settings"] as Dictionary<string, object>;
                                                if (valuesPart != null)
                                                {
                                                    // A missing "connectedLayer" key throws and yields
                                                    // null; a non-object value gives null through the
                                                    // "as" cast.
                                                    connectedLayerConfig = valuesPart["connectedLayer"] as Dictionary<string, object>;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    } 
                    else if (Configuration.Contains("WebPartConnectivitySelectedLayer"))
                    {
                        object configurationObj = serializer.DeserializeObject(HttpUtility.UrlDecode(Configuration));
                        if (configurationObj != null)
                        {
                            Dictionary<string, object> configurationValues = configurationObj as Dictionary<string, object>;
                            // A missing WebPartConnectivitySelectedLayer key throws here and the
                            // catch returns null.
                            connectedLayerConfig = configurationValues["WebPartConnectivitySelectedLayer"] as Dictionary<string, object>;
                        }
                    }
                }
            }
            catch
            {
                // Any parse or lookup failure counts as "no connectivity configured" rather than
                // breaking the page.
                return null;
            }
            return connectedLayerConfig;
        }

        /// <summary>
        /// Registers the connectivity script and the configuration hidden field and sets up the map iframe.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
                 
            // postbackBtn and the hidden fields come from CreateChildControls and must exist here,
            // since their ClientIDs go into the script.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(webPartConnectivityScriptKey))
            {
                // Picks the script that matches the controls built in CreateChildControls: button
                // click inside the UpdatePanel when a hive prefix exists, otherwise __doPostBack.
                Page.ClientScript.RegisterClientScriptBlock(this.GetType(), webPartConnectivityScriptKey,
                    String.Format(!String.IsNullOrEmpty(hive) ? EmbeddedScriptFormat : EmbeddedScriptFormatFullPagePostback, postbackBtn.ClientID, webPartConnectivityProviderParams.ClientID));
            }

            // The field's name is ClientID + "_configuration"; the same name goes to the iframe as
            // configurationId so the map page can find the initialization data.
            this.Page.ClientScript.RegisterHiddenField(ClientID + "_configuration", getInitializationData(Configuration, Configuration_User));
            
            // The query parameters depend on flags set in OnInit and on the tool part created by
            // CreateEditorParts.
            Dictionary<string, string> mapIFrameParams = GetMapIFrameQueryParameters();
            EsriMapsIFrame.Attributes["src"] = SharepointUtils.GetFullTokenHostedPageUrl(mapIFrameParams);
            // HeightStyle comes from GetMapIFrameQueryParameters; with no Height set this yields
            // "width: 100%; height: 500px; border: 0".
            EsriMapsIFrame.Attributes["style"] = string.Format("width: 100%; height: {0}; border: 0", mapIFrameParams["HeightStyle"]);
        }

        /// <summary>
        /// Sets the values isConnectivitySet and isRowProvider.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                // Connections are read only when a connected layer is configured and the current
                // context has a list item URL for the page.
                if (GetWebPartConnectivityConfiguration(Configuration) != null &&
                    !string.IsNullOrEmpty(SPContext.Current.ListItemServerRelativeUrl))
                {
                    // read configuration settings from server not from
                    // SPWebPartConnection they look like outdated
                    using (SPLimitedWebPartManager mgr = SPContext.Current.Web.
                        GetLimitedWebPartManager(SPContext.Current.ListItemServerRelativeUrl, PersonalizationScope.Shared))
                    {
                        // This counts every connection stored for the page; the loop matches
                        // connection point IDs only, not the IDs of the connected parts.
                        if (mgr.SPWebPartConnections.Count > 0)
                        {
                            IsConnectivitySet = true;
                            foreach (SPWebPartConnection connect in mgr.SPWebPartConnections)
                            {
                                // "EsriRowProvider" is the ID given to GetRowConnectionInterface's
                                // ConnectionProvider attribute.
                                if (!isRowProvider && connect.ProviderConnectionPointID == "EsriRowProvider")
                                {
                                    isRowProvider = true;
                                }
                                // The first "EsriParametersConsumer" connection with a
                                // row-to-parameters transformer supplies the column name;
                                // GetParametersData and RenderContents need it.
                                if (string.IsNullOrEmpty(_paramColumnName) && connect.ConsumerConnectionPointID == "EsriParametersConsumer" &&
                                    connect.Transformer != null)
                                {
                                    SPRowToParametersTransformer transformer = connect.Transformer as SPRowToParametersTransformer;
                                    if (transformer != null && transformer.ConsumerFieldNames.Length > 0)
                                    {
                                        // Only the first consumer field name is used; any further
                                        // mapped fields are ignored.
                                        _paramColumnName = transformer.ConsumerFieldNames[0];
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No stored connections clears the flag, so the iframe URL omits
                            // IsConnectivitySet.
                            IsConnectivitySet = false;
                        }
                    }
                }
            }
            catch 
            {

            }
            // base.OnInit runs even after a swallowed failure; flags keep whatever values were set
            // before the exception.
            base.OnInit(e);
        }

        /// <summary>
        /// Side effect: it stores the received consumer parameter in the hidden field read by the map.
        /// </summary>
        /// <param name="writer"></param>
        protected override void RenderContents(HtmlTextWriter writer)
        {

            // Both values are needed: the column name comes from OnInit, the value from the
            // provider's callback into GetParametersData.
            if (_paramValue != null && _paramColumnName != null)
            {
                // Written as "column=value", for example column "Title" and value "Parcel 7" give
                // "Title=Parcel 7"; the map page locates this field by the
                // webPartConnectivityConsumerParamsId query parameter.
                webPartConnectivityConsumerParams.Value = _paramColumnName + "=" + _paramValue.ToString();
            }

            base.RenderContents(writer);
        }

        /// <summary>
        /// Tells whether the website is in edit mode.
        /// </summary>
        private bool IsEditMode
        {
            get
            {
                // True only when the page is in edit display mode and this very part is the one
                // selected for editing.
                return ((WebPartManager != null) && 
                     (WebPartManager.DisplayMode == WebPartManager.EditDisplayMode) &&
                     (WebPartManager.SelectedWebPart == this));
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The hive prefix picks the postback style here and the script variant and
            // spServerVersion value later.
            hive = SharepointUtils.GetHivePrefix();
            if (string.IsNullOrEmpty(hive))
            {
                // Without an UpdatePanel the hidden button sits directly in the part, and the
                // client script raises a full postback through it.
                postbackBtn = new Button { ID = "btnFullPagePostback", Text = "btnFullPagePostback" };
                postbackBtn.Attributes["style"] = "display: none;";
                Controls.Add(postbackBtn);
            }
            else
            { 
                // Conditional mode with ChildrenAsTriggers means clicking the hidden button inside
                // refreshes only this panel instead of the whole page.
                UpdatePanel updatePanel = new UpdatePanel
                {
                    ID = "esriWebPartConnectivityUpdatePanel",
                    UpdateMode = UpdatePanelUpdateMode.Conditional,
                    ChildrenAsTriggers = true
                };
                Controls.Add(updatePanel);
                postbackBtn = new Button { ID = "btnJsUpdate", Text = "btnJsUpdate" };
                // Hidden with CSS so only UpdatePanelPostback clicks it.
                postbackBtn.Attributes["style"] = "display: none;";
                updatePanel.ContentTemplateContainer.Controls.Add(postbackBtn);
            }
  
            // Receives the features JSON from the map page through UpdatePanelPostback; GetTable
            // reads it on postback.
            webPartConnectivityProviderParams = new HiddenField() { ID = "providerParams" };
            Controls.Add(webPartConnectivityProviderParams);
            // Receives the "column=value" pair in RenderContents for the map page to read.
            webPartConnectivityConsumerParams = new HiddenField() { ID = "consumerParams" };
            Controls.Add(webPartConnectivityConsumerParams);
            // The iframe's src and style are filled in OnPreRender, once the query parameters can
            // be computed.
            EsriMapsIFrame = new HtmlGenericControl("iframe") { ID = "EsriMapPageFrame"};
            EsriMapsIFrame.Attributes["frameborder"] = "0";
            Controls.Add(EsriMapsIFrame);

            // Hides any overflow from the iframe within the part's box.
            Style["overflow"] = "hidden";
        }

        private Dictionary<string, string> GetMapIFrameQueryParameters()
        {
            // Site URL, locale and user e-mail are taken from the current SharePoint context; the
            // e-mail is null without a current user.
            string siteUrl = SPContext.Current.Web.Url;
            string locale = SPContext.Current.Web.Locale.Name;
            string userName = SPContext.Current.Web.CurrentUser != null ? SPContext.Current.Web.CurrentUser.Email : null;

            // Fallbacks used when a setting is absent from the configuration list.
            string signInOverHttpProxy = string.Empty;
            string connection = string.Empty;
            string esriMapsProxyUrl = "";
            //get network settings configured for the site
            try
            {
                // Source: configuration settings list in the root SPSite.
                SPList configurationSettingsList = SPContext.Current.Site.RootWeb.Lists[ListConstants.ConfigurationSettingList];
                SPListItem configurationItem;
                // First throws when no item has the title "ArcGISConnection", which jumps to the
                // catch; connection then stays empty.
                configurationItem = configurationSettingsList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "ArcGISConnection"));
                // A null value becomes "", and a non-string value becomes null through the "as"
                // cast.
                connection = (((configurationItem[ListConstants.ConfigurationSettingList_Value]) ?? "") as string);

                configurationItem = configurationSettingsList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "AllowSignInOverHttpProxy"));
                // A missing value falls back to "False".
                signInOverHttpProxy = (((configurationItem[ListConstants.ConfigurationSettingList_Value]) ?? "False") as string);

                configurationItem = configurationSettingsList.Items.Cast<SPListItem>().First(item1 => object.Equals(item1[ListConstants.Title], "EsriMapsProxy"));
                // A missing value falls back to "proxy.ashx".
                esriMapsProxyUrl = (((configurationItem[ListConstants.ConfigurationSettingList_Value]) ?? "proxy.ashx") as string);

            }
            catch 
            {
                // Only these two are reset; connection keeps any value read before the failing
                // lookup.
                signInOverHttpProxy = "False";
                esriMapsProxyUrl = "proxy.ashx";
            }
  
            // Dictionary.Add throws on a repeated key, so each key must be added once.
            Dictionary<string, string> queryDataList = new Dictionary<string, string>(); //Dictionary for storing all the querystring values
            queryDataList.Add("IsDlg", "1");
            queryDataList.Add("SiteUrl", siteUrl);
            queryDataList.Add("wpId", ClientID);
            queryDataList.Add("SPLanguage", locale);
            queryDataList.Add("SPUser", userName);
            queryDataList.Add("InitScriptPath", "EsriMapInit.js");
            queryDataList.Add("SiteUrlRelative", SPContext.Current.Web.ServerRelativeUrl);

            // The map page uses these client IDs to reach the hidden fields in the parent page.
            queryDataList.Add("webPartConnectivityProviderParamsId", webPartConnectivityProviderParams.ClientID);
            queryDataList.Add("webPartConnectivityConsumerParamsId", webPartConnectivityConsumerParams.ClientID);
            // Added only when OnInit found this part used as the EsriRowProvider side of a
            // connection.
            if (isRowProvider)
            {
                queryDataList.Add("webPartConnectivityHasRowConsumer", "true");
            }
            
            // Same name as the hidden field registered in OnPreRender.
            queryDataList.Add("configurationId", ClientID + "_configuration");
            queryDataList.Add("EsriMapsWebRoot", ListConstants.EsriMapsWebRootPath);
            queryDataList.Add("AllowSignInOverHttpProxy", signInOverHttpProxy);
            queryDataList.Add("EsriMapsProxyUrl", esriMapsProxyUrl);
            queryDataList.Add("ArcGISConnection", connection);

            if (IsConnectivitySet)
            {
                queryDataList.Add("IsConnectivitySet", "1");
            }
            
            bool autoSignGuest = false;
            // The AppId credential and guest support are read for the site at Browse permission
            // level.
            string OAuthAppId = TokenProvider.GetCredentialValue(SPContext.Current.Site, "AppId", PermissionsLevel.Browse, false);
            bool supportsGuest = TokenProvider.GetSupportsGuest(SPContext.Current.Site, PermissionsLevel.Browse);
            if (supportsGuest)
            {
               string v = TokenProvider.GetCredentialValue(SPContext.Current.Site, "AutoSignGuest", PermissionsLevel.Browse, false);
               // A failed parse leaves autoSignGuest false; "True" or "true" gives true, and any
               // other text, such as "yes", gives false.
               Boolean.TryParse(v, out autoSignGuest);
            }
            queryDataList.Add("OAuthAppId", OAuthAppId);
            queryDataList.Add("supportsGuest", supportsGuest ? "true" : "false");
            queryDataList.Add("autoSignGuest", autoSignGuest ? "true" : "false");

            if (!string.IsNullOrEmpty(hive))
            {
                // A hive prefix selects "SP2013"; no prefix selects "SP2010".
                queryDataList.Add("spServerVersion", "SP2013");
            }
            else
            {
                queryDataList.Add("spServerVersion", "SP2010");
            }
            if (IsEditMode)
            {
                // The tool pane is the editor part's parent; it is null when CreateEditorParts has
                // not run or the parent is not a ToolPane.
                ToolPane pane = esriMapToolPart != null ? esriMapToolPart.Parent as ToolPane : null;
                if (pane != null)
                {
                    if (pane.OK != null)
                    {
                        queryDataList.Add("toolPaneOkButtonClientId", pane.OK.ClientID);
                    }
                    if (pane.Apply != null)
                    {
                        queryDataList.Add("toolPaneApplyButtonClientId", pane.Apply.ClientID);
                    }
                }

                // Names the editor part's configuration control as its ClientID plus
                // "_Configuration", or an empty string when no editor part exists.
                queryDataList.Add("configurationEditId",
                    esriMapToolPart != null ? string.Format("{0}_Configuration", esriMapToolPart.ClientID) : string.Empty);
                queryDataList.Add("isEditMode", "1");
            }

            // Defaults to 500px; a Height of 300 pixels gives "300px" through Unit.ToString.
            string height = "500px";
            if (!this.Height.IsEmpty)
            {
                height = this.Height.ToString();
            }
          
            // OnPreRender also reads this entry to build the iframe style.
            queryDataList.Add("HeightStyle", height);

            return queryDataList;
        }

        public override EditorPartCollection CreateEditorParts()
        {
            // The editor part gets this part's ClientID, and the reference is kept so edit mode
            // can pass its IDs to the map page.
            esriMapToolPart = new EsriMapWebPartEditorPart(this.ClientID);
            return new EditorPartCollection(new EditorPart[] { esriMapToolPart});
        }

        private string getInitializationData(string sharedInitializationData, string userInitializationData)
        {
            string initializationData = null;
            // User data wins only in user personalization scope and when longer than two
            // characters; for example "{}" (length 2) or "" falls back to the shared value.
            if (WebPartManager != null &&
                WebPartManager.Personalization.Scope == System.Web.UI.WebControls.WebParts.PersonalizationScope.User &&
                userInitializationData != null && userInitializationData.Length > 2)
            {
                initializationData = userInitializationData;
            }
            else
            {
                initializationData = sharedInitializationData;
            }
            // Null becomes an empty string so the registered hidden field always has a value.
            initializationData = initializationData == null ? string.Empty : initializationData;
            return initializationData;
        }
        #endregion

        #region consumer role: sets at the server the path of the layer chosen for connectivity
        /// <summary>
        /// In this section the web is the consumer of the list item connected to the document which is being opened.
        /// It allows to find the map layer which corresponds to the document.
        /// </summary>
        public PropertyDescriptorCollection Schema
        {
            get
            {
                // The table is built lazily and kept in _table for later calls.
                if (_table == null)
                    _table = GetTable();
                // An empty table gets a default row so DefaultView[0] below exists.
                if (_table.Rows.Count == 0)
                    PopulateDefaultRows(_table);
                // The property descriptors of the first row view describe the table's columns,
                // which consumers use as the schema.
                return TypeDescriptor.GetProperties(_table.DefaultView[0]);
            }
        }

        [ConnectionProvider("Row", "EsriRowProvider")]
        public IWebPartRow GetRowConnectionInterface()
        {
            // Returns itself as the row interface; OnInit recognizes connections made through this
            // "EsriRowProvider" point.
            return this;
        }

        public void GetRowData(RowCallback callback)
        {
            // Rebuilt on each call from the current provider field value; an empty table sends
            // null to the consumer.
            _table = GetTable();
            callback(_table != null &&  _table.Rows.Count > 0 ? _table.DefaultView[0] : null);
        }

        [ConnectionProvider("Table", "EsriTableProvider")]
        public IWebPartTable GetTableConnectionInterface()
        {
            return this;
        }

        public void GetTableData(TableCallback callback)
        {
            // GetTable falls back to the default table, so a table is returned even when no
            // configuration exists.
            _table = GetTable();
            if (_table != null)
            {
                callback(_table != null && _table.Rows.Count > 0 ? _table.DefaultView : null);
            }
        }
        /// <summary>
        /// Receives the id of a row to show and sets it at the server 
        /// </summary>
        /// <param name="parameters"></param>
        private void GetParametersData(IDictionary parameters)
        {
            // A value is taken only when OnInit found the column name and the provider sent that
            // key.
            if (!string.IsNullOrEmpty(_paramColumnName) && parameters.Contains(_paramColumnName))
            {
                _paramValue = parameters[_paramColumnName];
            }
        }

       [ConnectionConsumer("Parameters", "EsriParametersConsumer")]
        public void SetConnectionInterface(IWebPartParameters provider)
       {
           // The consumer schema is this part's row schema, which builds _table when needed.
           provider.SetConsumerSchema(Schema);
           ParametersCallback cbGetParametersData = GetParametersData;
           // The provider may call back at once or later; GetParametersData only stores the value
           // for RenderContents.
           provider.GetParametersData(cbGetParametersData);

           _paramsProvider = provider;

        }

        /// <summary>
        /// Filled in OnInit from the transformer's first consumer field name.
        /// </summary>
        private string _paramColumnName;
        private IWebPartParameters _paramsProvider;
        /// <summary>
        /// Holds the received parameter value until RenderContents writes it into the consumer
        /// hidden field.
        /// </summary>
        private object _paramValue;

        /// <summary>
        /// Builds the table from the provider parameters, or the default table if none can be built.
        /// </summary>
        /// <returns></returns>
        private DataTable GetTable()
        {
            string features = null;
            // The value was written by the client script before the postback; an empty field
            // leaves features null.
            if (webPartConnectivityProviderParams != null && !string.IsNullOrEmpty(webPartConnectivityProviderParams.Value))
            {
                features = webPartConnectivityProviderParams.Value;
            }
            DataTable table = ConstructTableFromConfig(features);
            // Null means no layer fields are configured, and the placeholder table is used
            // instead.
            if (table == null)
            {
                table = GetDefaultTable();
            }
            return table;
        }

        private DataTable GetDefaultTable()
        {
            // Placeholder with one string column whose name and value are the same message, plus X
            // = 10 and Y = 20, so consumers still get a schema and a row.
            DataTable table = new DataTable();
            DataColumn col = new DataColumn();
            col.DataType = typeof(string);
            col.ColumnName = "Esri Map Web Part Connectivity not enabled";
            table.Columns.Add(col);
            col = new DataColumn();
            col.DataType = typeof(int);
            col.ColumnName = "X";
            table.Columns.Add(col);
            col = new DataColumn();
            col.DataType = typeof(int);
            col.ColumnName = "Y";
            table.Columns.Add(col);
            DataRow row = table.NewRow();
            row["Esri Map Web Part Connectivity not enabled"] = "Esri Map Web Part Connectivity not enabled";
            row["X"] = 10;
            row["Y"] = 20;
            table.Rows.Add(row);
            return table;
        }
        /// <summary>
        /// Creates column titles from the configuration passed by the portlet. 
        /// </summary>        
        /// <param name="features">Feature set with actual data.</param>
        private DataTable ConstructTableFromConfig(string features)
        {
            DataTable table = null;
   
            // Empty configuration returns null, which GetTable replaces with the default table.
            if (string.IsNullOrEmpty(Configuration))
            {
                return null;
            }

            Dictionary<string, object> layerInfo = GetWebPartConnectivityConfiguration(Configuration);
            if (layerInfo != null && layerInfo.ContainsKey("fields"))
            {
                object fieldsPart = layerInfo["fields"];
                if (fieldsPart != null)
                {
                    // The parsed "fields" array is object[], which matches IEnumerable<object>.
                    var fieldInfoCollection = fieldsPart as IEnumerable<object>;
                    if (fieldInfoCollection != null)
                    {
                        table = new DataTable();
                        List<string> fieldAliases = new List<string>();
                        foreach (object fieldSpec in fieldInfoCollection)
                        {
                            var fieldInfo = fieldSpec as Dictionary<String, Object>;
                            // Each column is named by the field alias; fields without an alias get
                            // no column, so row attributes must use the alias keys.
                            string alias = fieldInfo.ContainsKey("alias") ? fieldInfo["alias"] as string : null;
                            if (!string.IsNullOrEmpty(alias))
                            {
                                fieldAliases.Add(alias);
                                DataColumn column = new DataColumn();
                                // Fields without a "type" key also get no column.
                                if (fieldInfo.ContainsKey("type"))
                                {
                                    Type columnType = null;
                                    // Only these four field types are mapped; for example, a field
                                    // typed "esriFieldTypeSmallInteger" reaches the default case.
                                    switch ((string)fieldInfo["type"])
                                    {
                                        case "esriFieldTypeString":
                                            columnType = typeof(string);
                                            break;
                                        case "esriFieldTypeInteger":
                                            columnType = typeof(int);
                                            break;
                                        case "esriFieldTypeDouble":
                                            columnType = typeof(double);
                                            break;
                                        case "esriFieldTypeDate":
                                            columnType = typeof(DateTime);
                                            break;
                                        default:
                                            // This continue applies to the enclosing foreach, so
                                            // an unmapped type skips the field entirely.
                                            continue;
                                    }
                                    column.DataType = columnType;
                                    column.ColumnName = alias;
                                    // Two fields with the same alias make Columns.Add throw a
                                    // DuplicateNameException, which this method does not catch.
                                    table.Columns.Add(column);
                                }
                            }                           
                        }
                        // && binds tighter than ||: rows come from JSON when features exist, or on
                        // a first, non-postback load of a row provider. In that second case
                        // features is empty and the table keeps its columns with no rows.
                        if (!string.IsNullOrEmpty(features) || Page != null && !Page.IsPostBack && isRowProvider)
                        {
                            //template design, Page != null && !Page.IsPostBack, allows the side bar WebPart to show the columns. 
                            PopulateRowsFromJson(table, features);
                        }
                        else
                        {
                            // Without features, a single sentinel row keeps the schema and
                            // DefaultView[0] usable.
                            PopulateDefaultRows(table);
                        }

                    }
                }
            }

            return table;
        }

        private void PopulateRowsFromJson(DataTable table, string features)
        {
            if (!string.IsNullOrEmpty(features))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Features arrive URL-encoded and are expected to form a JSON array of objects,
                // each with an "attributes" object.
                object queryResultObj = serializer.DeserializeObject(HttpUtility.UrlDecode(features));
                if (queryResultObj != null)
                {
                    IEnumerable<object> rowCollection = queryResultObj as IEnumerable<object>;
                    if (rowCollection != null && rowCollection.Count() > 0)
                    {
                        foreach (object rowKeyVal in rowCollection)
                        {                        
                            var row = rowKeyVal as Dictionary<String, Object>;

                            if (row != null && row.ContainsKey("attributes"))
                            {
                                object attrSpec = row["attributes"];
                  
                                if (attrSpec != null)
                                {
                                    // A row is added for each feature whose attributes value is
                                    // not null, even when it is not an object, in which case every
                                    // column stays DBNull.
                                    DataRow newRow = table.NewRow();
                                    var attributes = attrSpec as Dictionary<string, object>;
                                    if (attributes != null)
                                    {
                                        foreach (DataColumn column in table.Columns)
                                        {
                                            // Attribute keys are matched against column names,
                                            // which are the aliases; unmatched columns stay
                                            // DBNull.
                                            if (attributes.ContainsKey(column.ColumnName))
                                            {
                                                object valueOriginal = attributes[column.ColumnName];
                                                // Conversion runs only when the JSON type differs
                                                // from the column type; for example, 12.5 parsed as
                                                // decimal goes to a double column by parsing its
                                                // text.
                                                if (valueOriginal != null && valueOriginal.GetType() != column.DataType)
                                                {
                                                    try
                                                    {
                                                        if (column.DataType == typeof(string))
                                                        {
                                                            valueOriginal = valueOriginal.ToString();
                                                        }
                                                        else if (column.DataType == typeof(int))
                                                        {
                                                            int valueInt;
                                                            // A failed parse leaves the original value, which
                                                            // the assignment below then tries to store as it is.
                                                            if (Int32.TryParse(valueOriginal.ToString(), out valueInt))
                                                            {
                                                                valueOriginal = valueInt;
                                                            }
                                                        }
                                                        else if (column.DataType == typeof(double))
                                                        {
                                                            double valueDouble;
                                                            if (double.TryParse(valueOriginal.ToString(), out valueDouble))
                                                            {
                                                                valueOriginal = valueDouble;
                                                            }
                                                        }
                                                        else if (column.DataType == typeof(DateTime))
                                                        {
                                                            var gmtDateEndoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                                            // Date values are milliseconds since the Unix epoch
                                                            // in UTC; 86400000 gives 2 January 1970 UTC, then
                                                            // converted to server local time. The cast only
                                                            // unboxes a long, and other boxed types fall into
                                                            // the catch, which keeps the value.
                                                            valueOriginal = gmtDateEndoch.AddMilliseconds((long)valueOriginal).ToLocalTime();
                                                        }
                                                    }
                                                    catch 
                                                    {
    
                                                    }
                                                }
                                                // JSON null is stored as DBNull.Value, since DataRow
                                                // does not take a null reference.
                                                newRow[column.ColumnName] = valueOriginal ?? DBNull.Value;
                                             
                                            }
                                        }
                                    }
                                    table.Rows.Add(newRow);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void PopulateDefaultRows(DataTable table)
        {
           
            // One sentinel row: empty strings, -1 for numbers and DateTime.MinValue for dates;
            // columns of other types stay DBNull.
            DataRow row = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                if (column.DataType == typeof(string))
                {
                    row[column.ColumnName] = string.Empty;
                }
                else if (column.DataType == typeof(double))
                {
                    row[column.ColumnName] = -1.0;
                }
                else if (column.DataType == typeof(int))
                {
                    row[column.ColumnName] = -1;
                }
                else if (column.DataType == typeof(DateTime))
                {
                    row[column.ColumnName] = DateTime.MinValue;
                }
            }
            table.Rows.Add(row); 
        }
        #endregion
    }
}
