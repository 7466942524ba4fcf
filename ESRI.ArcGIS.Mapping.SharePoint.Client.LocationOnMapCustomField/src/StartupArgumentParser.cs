/*
 * Builds the plug-in's startup state by first calling the base Parse with the init parameters and
 * then reading each setting from a named hidden field through the inherited
 * GetStringValueFromHiddenField. Plain settings are stored as read. JSON-valued settings are
 * deserialized into the location configuration, column value, form element list, list item and
 * configuration store. Parse must run before any property is read, because until then each
 * property holds its default. Afterwards LocationOnMapColumnValue is never null, while the other
 * deserialized properties stay null when their field is empty.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using SharePointListItem = ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointListItem;
using SharepointUtils = ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharepointUtils;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public class StartupArgumentParser : StartupArgumentParserBase
    {
        #region properties

        public bool IsEditMode
        {
            get;
            private set;
        }

        public string StartupConfigurationStoreFileUrl
        {
            get;
            private set;
        }        
 
        public string StartupConfigurationFileUrl
        {
            get;
            private set;
        }

        public LocationOnMapColumnValue LocationOnMapColumnValue
        {
            get;
            private set;
        }

        public string HiddenFieldClientId
        {
            get;
            private set;
        }

        public List<FormUIElement> FormUIElements
        {
            get;
            private set;
        }

        public SharePointListItem SharePointListItem
        {
            get;
            private set;
        }

        public bool IsAssociatedTaskItemComplete
        {
            get;
            private set;
        }

        public Guid AssociatedTaskListId
        {
            get;
            private set;
        }

        public string CloseAssociatedTaskHiddenFieldClientId
        {
            get;
            private set;
        }
       

        public LocationFieldConfiguration LocationFieldConfiguration { get; private set; }

        public ConfigurationStore ConfigurationStore
        {
            get;
            private set;
        }

        public string EntityName { get; private set; }

        public string EntityNameSpace { get; private set; }

        public string EncodedEntityInstanceId { get; private set; }

        public string ReadItemMethodName { get; private set; }
        #endregion

        public StartupArgumentParser()
            : base()
        { }

        public override void Parse(IDictionary<string, string> initParams)
        {
            // initParams goes only to the base; every setting below comes from hidden fields.
            base.Parse(initParams);

            // Convert.ToBoolean returns false for null and accepts True or False in any letter
            // case. Other text, including an empty string, throws FormatException, which Parse
            // does not catch.
            IsEditMode = Convert.ToBoolean(GetStringValueFromHiddenField("IsEditMode"));
            StartupConfigurationFileUrl = GetStringValueFromHiddenField("StartupConfigurationFileUrl");
            StartupConfigurationStoreFileUrl = GetStringValueFromHiddenField("StartupConfigurationStoreFileUrl");
            EncodedEntityInstanceId = GetStringValueFromHiddenField("EncodedEntityInstanceId");
            EntityName = GetStringValueFromHiddenField("EntityName");
            EntityNameSpace = GetStringValueFromHiddenField("EntityNameSpace");
            ReadItemMethodName = GetStringValueFromHiddenField("ReadItemMethodName");

            // An empty value leaves LocationFieldConfiguration null. Any exception from
            // deserializing is not caught here, so it stops Parse before the later fields are
            // read.
            string geographicValue = GetStringValueFromHiddenField("LocationFieldConfiguration");
            if (!string.IsNullOrEmpty(geographicValue))
            {
                LocationFieldConfiguration = JsonSerializer.Deserialize<LocationFieldConfiguration>(geographicValue);
            }

            string locationOnMapColumnValueStr = GetStringValueFromHiddenField("LocationOnMapColumnValue");
            if (!string.IsNullOrEmpty(locationOnMapColumnValueStr))
            {
                LocationOnMapColumnValue = JsonSerializer.Deserialize<LocationOnMapColumnValue>(locationOnMapColumnValueStr);
            }

            // Guarantees a non-null column value when the field is empty or deserializes to null,
            // so callers need no null check.
            if (LocationOnMapColumnValue == null)
            {
                LocationOnMapColumnValue = new LocationOnMapColumnValue();
            }


            HiddenFieldClientId = GetStringValueFromHiddenField("HiddenFieldClientId");

            CloseAssociatedTaskHiddenFieldClientId = GetStringValueFromHiddenField("CloseAssociatedTaskHiddenFieldClientId");
            // A deserialization failure here is swallowed and replaced by an empty list, but an
            // empty field leaves FormUIElements null.
            string formUIElementsListStr = GetStringValueFromHiddenField("FormUIElements");
            if (!string.IsNullOrEmpty(formUIElementsListStr))
            {
                try
                {
                    FormUIElements = JsonSerializer.Deserialize<List<FormUIElement>>(formUIElementsListStr);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogError(ex);
                    FormUIElements = new List<FormUIElement>();
                }
            }

            // Same pattern: unreadable JSON gives an empty SharePointListItem, and an empty field
            // leaves it null.
            string spListItemStr = GetStringValueFromHiddenField("SharePointListItem");
            if (!string.IsNullOrEmpty(spListItemStr))
            {
                try
                {
                    SharePointListItem = JsonSerializer.Deserialize<SharePointListItem>(spListItemStr);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogError(ex);
                    SharePointListItem = new SharePointListItem();
                }
            }

            // Only a non-empty string that SharepointUtils.IsGUID accepts is converted; otherwise
            // AssociatedTaskListId stays Guid.Empty.
            string associatedTaskListId = GetStringValueFromHiddenField("TaskListId");
            if (!string.IsNullOrEmpty(associatedTaskListId) && SharepointUtils.IsGUID(associatedTaskListId))
            {
                AssociatedTaskListId = new Guid(associatedTaskListId);
            }

            string isAssociatedTaskItemCompleteStr = GetStringValueFromHiddenField("IsAssociatedTaskItemComplete");
            // This never throws: "TRUE" gives true, while null, "1" or any other text gives false.
            IsAssociatedTaskItemComplete = "true".Equals(isAssociatedTaskItemCompleteStr, StringComparison.InvariantCultureIgnoreCase);

            // This is the last step and is not wrapped in a try/catch, so a failure here reaches
            // the caller after every other property is already set.
            string configurationStroe = GetStringValueFromHiddenField("ConfigurationStore");
            if (!string.IsNullOrEmpty(configurationStroe))
            {
                ConfigurationStore = JsonSerializer.Deserialize<ConfigurationStore>(configurationStroe);
            }
          
        }
    }
}
