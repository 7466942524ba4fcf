namespace ESRI.ArcGIS.Mapping.Sharepoint.Client.LocationOnMapEditor
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;

    /// <summary>
    /// Helper class for parsing the Silverlight initialization parameters and the values of hidden fields on the hosting page.
    /// </summary>
    public class StartupArgumentParser : StartupArgumentParserBase
    {
        /// <summary>
        /// Gets URL of startup configuration store.
        /// </summary>
        public string StartupConfigurationStoreFileUrl { get; private set; }

        /// <summary>
        /// Gets client Id for hidden input HTML element containing list item field value for LocationFieldConfiguration column.
        /// </summary>
        public string HiddenLocationFieldConfigurationFieldClientID { get; private set; }

        /// <summary>
        /// Gets client Id for hidden input HTML element containing a value a flag indicating if the XAML is valid.
        /// </summary>
        public string HiddenValidationFailedFieldClientID { get; private set; }

        /// <summary>
        /// Gets configuration for LocationOnMap field.
        /// </summary>
        public LocationFieldConfiguration LocationFieldConfiguration { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the editor is enabled.
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Gets message that appears when the editor is disabled.
        /// </summary>
        public string DisabledMessage { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the site column being edited is applicable.
        /// </summary>
        public bool IsSiteColumnApplicable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether someone is currently adding a site column.
        /// </summary>
        public bool IsAddingSiteColumn { get; private set; }

        /// <summary>
        /// Gets message to display when the site column is not applicable.
        /// </summary>
        public string SiteColumenNotApplicableMessage { get; private set; }

        /// <summary>
        /// Gets configuration store for Client's in memory configurtion.
        /// </summary>
        public ConfigurationStore ConfigurationStore { get; private set; }

        /// <summary>
        /// Gets list of site columns to be used for any drop-down.
        /// </summary>
        public List<FieldInfo> Fields { get; private set; }

        /// <summary>
        /// Parse initialize parameters
        /// </summary>
        /// <param name="initParams">The init parameters</param>
        public override void Parse(IDictionary<string, string> initParams)
        {
            base.Parse(initParams);

            // When the stored configuration cannot be deserialized an empty configuration is used
            // instead of failing startup. When the field is empty the configuration stays null.
            string serializedLocationFieldConfiguration = GetStringValueFromHiddenField("LocationFieldConfiguration");
            if (!string.IsNullOrEmpty(serializedLocationFieldConfiguration))
            {
                try
                {
                    this.LocationFieldConfiguration = JsonSerializer.Deserialize<LocationFieldConfiguration>(serializedLocationFieldConfiguration);
                }
                catch
                {
                    this.LocationFieldConfiguration = new LocationFieldConfiguration(); 
                }
            }

            string fieldsFromHiddenField = this.GetStringValueFromHiddenField("Fields");
            if (!string.IsNullOrEmpty(fieldsFromHiddenField))
            {
                // Fields and ConfigurationStore stay null when their hidden fields are empty.
                // Unlike the location configuration, a deserialization failure here is not caught.
                this.Fields = JsonSerializer.Deserialize<List<FieldInfo>>(fieldsFromHiddenField);
            }
            
            this.StartupConfigurationStoreFileUrl = this.GetStringValueFromHiddenField("StartupConfigurationStoreFileUrl");
            this.HiddenLocationFieldConfigurationFieldClientID = this.GetStringValueFromHiddenField("HiddenLocationFieldConfigurationsFieldClientID");
            this.HiddenValidationFailedFieldClientID = this.GetStringValueFromHiddenField("HiddenValidationFailedFieldClientID");

            this.DisabledMessage = this.GetStringValueFromHiddenField("DisabledMessage");
            this.SiteColumenNotApplicableMessage = this.GetStringValueFromHiddenField("SiteColumenNotApplicableMessage");
            
            this.DisabledMessage = this.GetStringValueFromHiddenField("DisabledMessage");

            string isEnableString = this.GetStringValueFromHiddenField("IsEnabled");
            if (!string.IsNullOrEmpty(isEnableString))
            {
                // IsEnabled, IsSiteColumnApplicable and IsAddingSiteColumn all default to true
                // when their hidden field is empty; each expects a JSON boolean.
                this.IsEnabled = JsonSerializer.Deserialize<bool>(isEnableString);
            }
            else
            {
                this.IsEnabled = true;
            }

            string isApplicableToSiteColumnString = this.GetStringValueFromHiddenField("IsSiteColumnApplicable");
            if (!string.IsNullOrEmpty(isApplicableToSiteColumnString))
            {
                this.IsSiteColumnApplicable = JsonSerializer.Deserialize<bool>(isApplicableToSiteColumnString);
            }
            else
            {
                this.IsSiteColumnApplicable = true;
            }

            string isAddingSiteColumn = this.GetStringValueFromHiddenField("IsAddingSiteColumn");
            if (!string.IsNullOrEmpty(isAddingSiteColumn))
            {
                this.IsAddingSiteColumn = JsonSerializer.Deserialize<bool>(isAddingSiteColumn);
            }
            else
            {
                this.IsAddingSiteColumn = true;
            }

            string configurationStore = this.GetStringValueFromHiddenField("ConfigurationStore");
            if (!string.IsNullOrEmpty(configurationStore))
            {
                this.ConfigurationStore = JsonSerializer.Deserialize<ConfigurationStore>(configurationStore);
            }
        }
    }
}
