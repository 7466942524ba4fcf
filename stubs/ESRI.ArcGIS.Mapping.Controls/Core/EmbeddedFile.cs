// Stand-in for the mapping framework: reads the default files embedded in this assembly under ESRI.ArcGIS.Mapping.Core.Embedded.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.IO;

    internal static class EmbeddedFile
    {
        public static string Read(string name)
        {
            using (var stream = typeof(EmbeddedFile).Assembly.GetManifestResourceStream("ESRI.ArcGIS.Mapping.Core.Embedded." + name))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
