/*
 * Reads and writes the online portal's JSON for the wizard's data classes (LoadObject, SaveObject)
 * through Json.NET: members go by their DataMember names (every public property of a class without
 * a data contract), enums by their EnumMember values, and dictionaries are plain JSON objects. A
 * member marked EmitDefaultValue = false is left out while it holds its default. The static forms
 * hand on to the mapping framework's serializer, which writes the values the hosting page exchanges
 * with the wizard.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class JsonSerializer
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };

        public static string Serialize<T>(T value)
        {
            return ESRI.ArcGIS.Mapping.Core.JsonSerializer.Serialize<T>(value);
        }

        public static T Deserialize<T>(string json)
        {
            return ESRI.ArcGIS.Mapping.Core.JsonSerializer.Deserialize<T>(json);
        }

        public T LoadObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public string SaveObject<T>(T value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }
    }
}
