// Stand-in for the mapping framework: writes and reads data contracts as JSON (DataContractJsonSerializer, dictionaries as JSON objects).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;

    public static class JsonSerializer
    {
        // Dictionaries are written as JSON objects, e.g. {"sourceCountry":"US"}.
        static DataContractJsonSerializerSettings Settings(System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            return new DataContractJsonSerializerSettings { KnownTypes = knownTypes, UseSimpleDictionaryFormat = true };
        }

        public static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), Settings(null)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static string Serialize<T>(T value, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), Settings(knownTypes)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T), Settings(null)).ReadObject(stream);
            }
        }
    
        public static T Deserialize<T>(string json, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T), Settings(knownTypes)).ReadObject(stream);
            }
        }
}
}
