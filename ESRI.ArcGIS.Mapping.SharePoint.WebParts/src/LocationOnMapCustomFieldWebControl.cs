// The Location field's control on list item forms: hosts the location-on-map Silverlight application with the
// item, the field's configuration, the form's input elements and the settings it reads, keeps the column value
// the application writes into a hidden input, and closes the item's review task when the application asks to.
// On the New and Edit forms it puts the Location contextual group on the form's ribbon and writes the page
// component script that hands the group's commands to the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.ServerControls;
using Microsoft.BusinessData.MetadataModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.BusinessData.SharedService;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Workflow;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    /// <summary>
    /// The Silverlight application reads everything it needs from the InitializationData filled in
    /// OnPreRender and writes back through two hidden inputs whose client ids it is given; on
    /// postback Value returns the posted column value and UpdateFieldValueInItem stores it.
    /// </summary>
    public class LocationOnMapCustomFieldWebControl : BaseFieldControl
    {
        /// <summary>
        /// Holds the column value as JSON; empty means the application has written nothing on this
        /// request.
        /// </summary>
        private HiddenField hdnColumnValue;
        /// <summary>
        /// The application sets it to "true" (any case) to ask that the item's review task be
        /// closed on save.
        /// </summary>
        private HiddenField hdnCloseAssociatedTask;
        private SilverlightControlHost silverlightControlHost;
        /// <summary>
        /// Set only by registerRibbon when the page has a ribbon; Render writes it only when it is
        /// not null.
        /// </summary>
        private string pageComponentScript;

        public string TypeName { get; set; }

        public string DisplayName { get; set; }

        public SPFieldCollection ListFields { get; set; }

        /// <summary>
        /// The column value: what the application wrote on this request, else the item's.
        /// </summary>
        public override object Value
        {
            get
            {
                // Child controls may not exist yet when the form reads or sets Value, so they are
                // created on demand.
                EnsureChildControls();
                // On the first request, or when the application wrote nothing, the hidden field is
                // empty and the item's stored value is returned.
                return string.IsNullOrEmpty(hdnColumnValue.Value) ? ItemFieldValue : hdnColumnValue.Value;
            }
            set
            {
                EnsureChildControls();
                // A value that is not a string clears the hidden field, so the getter then falls
                // back to the item's value.
                hdnColumnValue.Value = value as string;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Fixed ids keep the inputs' client ids and posted names the same from render to
            // postback.
            hdnColumnValue = new HiddenField { ID = "LocationOnMapColumnValue" };
            hdnCloseAssociatedTask = new HiddenField { ID = "CloseAssociatedTask" };
            silverlightControlHost = new SilverlightControlHost
            {
                ID = "LocationOnMapSilverlightControl",
                Width = new Unit(100, UnitType.Percentage),
                Height = new Unit(400, UnitType.Pixel)
            };
            Controls.Add(hdnColumnValue);
            Controls.Add(hdnCloseAssociatedTask);
            Controls.Add(silverlightControlHost);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            SPWeb web = SPContext.Current.Web;
            SPWeb rootWeb = SPContext.Current.Site.RootWeb;
            // The xap is served from the layouts folder under the hive prefix, the same prefix
            // that selects the 2010 or 2013 form reader below.
            silverlightControlHost.Source = web.Url + "/_layouts/" + SharepointUtils.GetHivePrefix() + "ESRI.ArcGIS.Mapping.SharePoint/xap/ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.xap";
            silverlightControlHost.Culture = web.Locale.Name;

            var data = silverlightControlHost.InitializationData;
            data.Add("SiteUrl", web.Url);
            data.Add("RootSiteUrl", rootWeb.Url);
            data.Add("WebApplicationUrl", SharepointUtils.GetWebAppUrlOfCurrentSite());
            data.Add("SharePointServerVersion", SharepointUtils.GetInstalledSharePointVersion().ToString());
            // True on the New and Edit forms, false only on the Display form.
            data.Add("IsEditMode", (ControlMode != SPControlMode.Display).ToString());
            // Both files are looked up in the "Esri Maps Configuration Files" library.
            data.Add("StartupConfigurationFileUrl", ListHelperUtility.GetFilePath(ListConstants.LOCATION_FIELD_MAP_DOCUMENT_NAME, "Esri Maps Configuration Files"));
            data.Add("StartupConfigurationStoreFileUrl", ListHelperUtility.GetFilePath(ListConstants.LOCATE_WORKFLOW_CONFIGURATION_NAME, "Esri Maps Configuration Files"));
            // The application writes the column value and the close-task flag into the inputs with
            // these client ids.
            data.Add("HiddenFieldClientId", hdnColumnValue.ClientID);
            data.Add("CloseAssociatedTaskHiddenFieldClientId", hdnCloseAssociatedTask.ClientID);
            // Base maps, locators and the other settings come from the root web, so every site in
            // the collection sees the same store.
            data.Add("ConfigurationStore", JsonSerializer.Serialize<ConfigurationStore>(getConfigurationStore(rootWeb)));

            // A field of another type gives no LocationFieldConfiguration entry.
            var locationField = Field as LocationOnMapCustomField;
            if (locationField != null)
            {
                data.Add("LocationFieldConfiguration", JsonSerializer.Serialize<LocationFieldConfiguration>(locationField.LocationFieldConfiguration));
            }

            // The posted value if there is one, else the item's; null is sent as an empty string.
            string columnValueJson = Value as string;
            data.Add("LocationOnMapColumnValue", columnValueJson ?? string.Empty);

            // An empty hive prefix selects the SharePoint 2010 form reader, any other prefix the
            // 2013 one; a null result leaves FormUIElements out.
            List<FormUIElement> formElements = string.IsNullOrEmpty(SharepointUtils.GetHivePrefix())
                ? SharePointFormWebPageUtils.GetFormUIElements2010(Page, this)
                : SharePointFormWebPageUtils.GetFormUIElements2013(Page, this);
            if (formElements != null)
            {
                data.Add("FormUIElements", JsonSerializer.Serialize<List<FormUIElement>>(formElements));
            }

            // Without an item, SharePointListItem is left out and
            // addExternalDataInitializationData adds nothing.
            SPListItem item = ListItem;
            if (item != null)
            {
                data.Add("SharePointListItem", JsonSerializer.Serialize<SharePointListItem>(toSharePointListItem(item)));
            }

            // TaskListId is sent only when the list's locate-address workflow has a task list;
            // IsAssociatedTaskItemComplete is false when the column value names no task or the
            // task is not found.
            SPList taskList = getTaskList();
            if (taskList != null)
            {
                data.Add("TaskListId", taskList.ID.ToString());
                SPListItem task = getAssociatedTask(taskList, columnValueJson);
                data.Add("IsAssociatedTaskItemComplete", (task != null && isComplete(task)).ToString());
            }

            addExternalDataInitializationData(data, item);

            // The ribbon and its page component are set up only on the New and Edit forms.
            if (ControlMode != SPControlMode.Display)
            {
                registerRibbon();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (pageComponentScript != null)
            {
                // The page component script follows the control's own markup.
                writer.Write("<script type=\"text/javascript\">//<![CDATA[\n{0}\n//]]></script>", pageComponentScript);
            }
        }

        /// <summary>
        /// Registers the Location contextual group (with the map web part ribbon's group template) on the form's
        /// ribbon, and builds the script that loads the page component and creates it for this control's plug-in.
        /// A page without a ribbon gets neither.
        /// </summary>
        private void registerRibbon()
        {
            SPRibbon ribbon = SPRibbon.GetCurrent(Page);
            if (ribbon == null)
            {
                return;
            }
            // CUI.js and SP.Ribbon.js are registered to load after the page UI; the page component
            // script waits for sp.ribbon.js before it runs.
            ScriptLink.RegisterScriptAfterUI(Page, "CUI.js", false, true);
            ScriptLink.RegisterScriptAfterUI(Page, "SP.Ribbon.js", false, true);
            var group = new XmlDocument();
            using (Stream stream = typeof(LocationOnMapCustomFieldWebControl).Assembly.GetManifestResourceStream("ESRI.ArcGIS.Mapping.SharePoint.WebParts.Ribbon.LocationFieldRibbonConfiguration.xml"))
            {
                group.Load(stream);
            }
            // Each attribute value beginning with "$Resources:" is replaced by the Strings entry
            // named by the rest of it: Substring(11) drops the 11 characters of the prefix, so
            // "$Resources:Locate" reads key "Locate"; a missing key gives an empty string.
            foreach (XmlAttribute attribute in group.SelectNodes("//@*[starts-with(., '$Resources:')]"))
            {
                attribute.Value = Resources.Strings.ResourceManager.GetString(attribute.Value.Substring(11), Resources.Strings.Culture) ?? string.Empty;
            }
            // The contextual group is added beside the page's other contextual tabs.
            ribbon.RegisterDataExtension(group.DocumentElement, "Ribbon.ContextualTabs._children");
            var templates = new XmlDocument();
            // The group uses the map web part ribbon's group templates, so each template element
            // is registered on its own under the ribbon's templates.
            templates.LoadXml(RibbonBuilder.GetRibbonTemplateXml());
            foreach (XmlElement template in templates.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                ribbon.RegisterDataExtension(template, "Ribbon.Templates._children");
            }
            // The tab id is taken from the group's Tab child, and the group is made visible with
            // an empty context id.
            ribbon.MakeTabAvailable(((XmlElement)group.DocumentElement.SelectSingleNode("Tab")).GetAttribute("Id"));
            ribbon.MakeContextualGroupInitiallyVisible(group.DocumentElement.GetAttribute("Id"), string.Empty);
            const string scriptName = "ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.js";
            string scriptUrl = Page.ClientScript.GetWebResourceUrl(typeof(LocationOnMapCustomFieldWebControl), "ESRI.ArcGIS.Mapping.SharePoint.WebParts.Javascript." + scriptName);
            // The script registers the page component file for on-demand loading, waits until
            // sp.ribbon.js has loaded, loads the file and then creates the component for the
            // Silverlight host's client id. The url and client id are encoded to sit inside double
            // quotes.
            pageComponentScript = string.Format(
                "SP.SOD.registerSod(\"{0}\", \"{1}\");\n" +
                "SP.SOD.executeOrDelayUntilScriptLoaded(function(){{\n" +
                "    SP.SOD.executeFunc(\"{0}\", \"ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField\", function(){{\n" +
                "        ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.create(\"{2}\");\n" +
                "    }});\n" +
                "}}, \"sp.ribbon.js\");",
                scriptName, HttpUtility.JavaScriptStringEncode(scriptUrl), HttpUtility.JavaScriptStringEncode(silverlightControlHost.ClientID));
        }

        /// <summary>
        /// When the form is saved: stores the column value and closes the item's review task if asked to.
        /// </summary>
        public override void UpdateFieldValueInItem()
        {
            // BaseFieldControl copies Value into the item here; the task is handled afterwards.
            base.UpdateFieldValueInItem();
            EnsureChildControls();
            // Anything but "true" leaves the task untouched.
            if (string.Equals(hdnCloseAssociatedTask.Value, "true", StringComparison.OrdinalIgnoreCase))
            {
                SPList taskList = getTaskList();
                // The task id is read from the posted column value, the same JSON the item
                // receives.
                SPListItem task = taskList != null ? getAssociatedTask(taskList, Value as string) : null;
                // A task that is already complete is left alone; closing sets both values
                // isComplete checks, 1.0 percent and status "Completed".
                if (task != null && !isComplete(task))
                {
                    task["PercentComplete"] = 1.0;
                    task["Status"] = "Completed";
                    task.Update();
                }
            }
        }

        private SPList getTaskList()
        {
            // Only the list's locate-address workflow association counts; no list, no such
            // association or an association without a task list gives null.
            SPList list = List;
            if (list == null)
            {
                return null;
            }
            var workflowBaseId = new Guid(SPConstants.LocateAddressWorkflowId);
            SPWorkflowAssociation association = list.WorkflowAssociations.Cast<SPWorkflowAssociation>().FirstOrDefault(a => a.BaseId == workflowBaseId);
            if (association == null || association.TaskListId == Guid.Empty)
            {
                return null;
            }
            return list.ParentWeb.Lists.GetList(association.TaskListId, false);
        }

        private static SPListItem getAssociatedTask(SPList taskList, string columnValueJson)
        {
            // No column value means no task to look up.
            if (string.IsNullOrEmpty(columnValueJson))
            {
                return null;
            }
            var columnValue = JsonSerializer.Deserialize<LocationOnMapColumnValue>(columnValueJson);
            // A negative AssociatedTaskListItemId means the value names no task.
            if (columnValue == null || columnValue.AssociatedTaskListItemId < 0)
            {
                return null;
            }
            // The task list is scanned item by item for the matching ID; no match gives null.
            return taskList.Items.Cast<SPListItem>().FirstOrDefault(t => t.ID == columnValue.AssociatedTaskListItemId);
        }

        private static bool isComplete(SPListItem task)
        {
            // Done when Status is "Completed" in any case, or PercentComplete is at least 1.0 (1.0
            // being 100 percent); a null percentage leaves only the status test.
            object percent = task["PercentComplete"];
            return string.Equals(task["Status"] as string, "Completed", StringComparison.OrdinalIgnoreCase)
                || (percent != null && Convert.ToDouble(percent) >= 1.0);
        }

        private static SharePointListItem toSharePointListItem(SPListItem item)
        {
            // Hidden fields and null values are skipped; every other value is sent as its string
            // form under the field's internal name.
            var listItem = new SharePointListItem { ID = item.ID.ToString(), Url = item.Url };
            foreach (SPField field in item.Fields)
            {
                object value = item[field.InternalName];
                if (!field.Hidden && value != null)
                {
                    listItem.SetAttribute(field.InternalName, value.ToString());
                }
            }
            return listItem;
        }

        private static ConfigurationStore getConfigurationStore(SPWeb rootWeb)
        {
            return new ConfigurationStore
            {
                BaseMaps = BaseMapsConfigListHelper.GetBaseMaps(rootWeb),
                Locators = LocatorsConfigListHelper.GetAvailableLocators(rootWeb),
                GeometryService = SharepointUtils.GetConfigurationSetting(rootWeb, "GeometryService"),
                BingMapsAppId = SharepointUtils.GetConfigurationSetting(rootWeb, "BingKey"),
                ArcGISProxy = SharepointUtils.GetConfigurationSetting(rootWeb, "ArcGISProxy"),
                ArcGISConnection = SharepointUtils.GetConfigurationSetting(rootWeb, "ArcGISConnection")
            };
        }

        /// <summary>
        /// For a list connected to an external table: the entity, the item's encoded instance id and the
        /// entity's read-item method, which the application uses to write the location back to the table.
        /// </summary>
        private static void addExternalDataInitializationData(IDictionary<string, string> data, SPListItem item)
        {
            if (item == null)
            {
                return;
            }
            // The property is written by BCSWorkflowHelper when it connects the list; lists
            // without it get no external data entries.
            var externalFieldName = item.ParentList.GetRootFolderProperty(SPConstants.ExternalDataFieldName) as string;
            // A property naming a column the list does not have also ends here.
            if (string.IsNullOrEmpty(externalFieldName) || !item.ParentList.Fields.ContainsField(externalFieldName))
            {
                return;
            }
            // A column of another type ends here too, so the entries below are added only for a
            // business data column.
            var externalField = item.ParentList.Fields.GetFieldByInternalName(externalFieldName) as SPBusinessDataField;
            if (externalField == null)
            {
                return;
            }
            data.Add("EntityName", externalField.EntityName);
            data.Add("EntityNameSpace", externalField.EntityNamespace);
            // The encoded instance id is read from the item's related field of the external
            // column.
            data.Add("EncodedEntityInstanceId", item[externalField.RelatedField] as string);
            // Without a BDC service the entity entries are still sent, but ReadItemMethodName is
            // left out.
            BdcService bdcService = SPFarm.Local.Services.GetValue<BdcService>(string.Empty);
            if (bdcService != null)
            {
                IMetadataCatalog catalog = bdcService.GetDatabaseBackedMetadataCatalog(SPServiceContext.GetContext(item.ParentList.ParentWeb.Site));
                IEntity entity = catalog.GetEntity(externalField.EntityNamespace, externalField.EntityName);
                // The first SpecificFinder method of the entity is the one the application is
                // given for reading a single row.
                data.Add("ReadItemMethodName", new BdcConnectListHelper(entity).getFirstMethodNameByType(MethodInstanceType.SpecificFinder));
            }
        }
    }
}
