// Stand-in for the mapping framework: writes data contracts as XML (DataContractSerializer).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;

    public static class XmlSerializer
    {
        public static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
