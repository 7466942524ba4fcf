/*
 * Reads the wizard's startup state after the base parser has run. Each value is read from a named
 * hidden field, and JSON values are deserialized into the objects that the wizard reads through
 * read-only properties. The fields handle missing or bad input in different ways. The
 * configuration store is always deserialized, with no guard. The field list and the user are
 * skipped when their text is empty. The location configuration and the association data fall back
 * to new empty instances when their JSON cannot be read. The sandbox flag stays false unless its
 * field holds text.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;

    public class StartupArgumentParser : StartupArgumentParserBase
    {
        public override void Parse(IDictionary<string, string> initParams)
        {
            base.Parse(initParams);
            StartupConfigurationStoreFileUrl = GetStringValueFromHiddenField("StartupConfigurationStoreFileUrl");

            // This value gets no emptiness check and no try/catch, unlike the later ones, so any
            // exception from the deserializer propagates out of Parse.
            var configurationStoreString = GetStringValueFromHiddenField("ConfigurationStore");

            ConfigurationStore = JsonSerializer.Deserialize<ConfigurationStore>(
                configurationStoreString);

            var fieldsString = GetStringValueFromHiddenField("Fields");
            // When the hidden field is null or empty, Fields keeps its default of null.
            if (!string.IsNullOrEmpty(fieldsString))
            {
                Fields = JsonSerializer.Deserialize<List<FieldInfo>>(fieldsString);
            }

            var locationFieldConfigurationString = GetStringValueFromHiddenField("LocationFieldConfiguration");
            if (!string.IsNullOrEmpty(locationFieldConfigurationString))
            {
                // An empty string leaves the property null, while text that fails to deserialize
                // gives a default-constructed instance. Callers can therefore tell "nothing saved"
                // apart from "saved but unreadable".
                try
                {
                    LocationFieldConfiguration =
                        JsonSerializer.Deserialize<LocationFieldConfiguration>(locationFieldConfigurationString);
                }
                catch
                {
                    LocationFieldConfiguration = new LocationFieldConfiguration();
                }
            }

            var geocodeWorkflowAssociationDataString = GetStringValueFromHiddenField("GeocodeWorkflowAssociationData");
            if (!string.IsNullOrEmpty(geocodeWorkflowAssociationDataString))
            {
                // This follows the same pattern: null when empty, a new empty instance when the
                // JSON throws.
                try
                {
                    GeocodeWorkflowAssociationData =
                        JsonSerializer.Deserialize<GeocodeWorkflowAssociationData>(geocodeWorkflowAssociationDataString);
                }
                catch
                {
                    GeocodeWorkflowAssociationData = new GeocodeWorkflowAssociationData();
                }
            }

            HiddenFieldClientID = GetStringValueFromHiddenField("HiddenFieldClientID");
            HiddenLocationFieldConfigurationFieldClientID = GetStringValueFromHiddenField("HiddenLocationFieldConfigurationsFieldClientID");
            OkButtonClientID = GetStringValueFromHiddenField("OkButtonClientID");
            CancelButtonClientID = GetStringValueFromHiddenField("CancelButtonClientID");

            var loggedInUserString = GetStringValueFromHiddenField("LoggedInUser");
            if (!string.IsNullOrEmpty(loggedInUserString))
            {
                LoggedInUser = JsonSerializer.Deserialize<UserEntity>(loggedInUserString);
            }

            var isSandboxString = GetStringValueFromHiddenField("IsSandbox");
            // Whitespace-only text counts as absent and leaves IsSandbox false. Otherwise
            // bool.Parse accepts "true" or "false" in any letter case and throws FormatException
            // on any other text.
            if (!string.IsNullOrWhiteSpace(isSandboxString))
            {
                IsSandbox = bool.Parse(isSandboxString);
            }
        }

        /// <summary>
        /// The location of the ConfigurationStore file.
        /// </summary>
        public string StartupConfigurationStoreFileUrl { get; private set; }

        /// <summary>
        /// This is null when the "Fields" hidden field was empty.
        /// </summary>
        public List<FieldInfo> Fields { get; private set; }

        public GeocodeWorkflowAssociationData GeocodeWorkflowAssociationData { get; private set; }

        public string HiddenFieldClientID { get; private set; }

        public string HiddenLocationFieldConfigurationFieldClientID { get; private set; }

        public string OkButtonClientID { get; private set; }

        public string CancelButtonClientID { get; private set; }

        /// <summary>
        /// This is null when the "LoggedInUser" hidden field was empty.
        /// </summary>
        public UserEntity LoggedInUser { get; private set; }
        /// <summary>
        /// This is null when the hidden field was empty, and a new empty instance when its JSON
        /// could not be deserialized.
        /// </summary>
        public LocationFieldConfiguration LocationFieldConfiguration { get; private set; }
        public bool IsSandbox { get; private set; }
        public ConfigurationStore ConfigurationStore { get; private set; }
    }
}
