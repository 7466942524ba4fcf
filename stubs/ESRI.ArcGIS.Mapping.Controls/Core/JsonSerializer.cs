// Stand-in for the mapping framework: writes and reads data contracts as JSON (DataContractJsonSerializer).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;

    public static class JsonSerializer
    {
        public static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static string Serialize<T>(T value, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), knownTypes).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
