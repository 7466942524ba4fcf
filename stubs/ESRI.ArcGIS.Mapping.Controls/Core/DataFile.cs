// Stand-in for the mapping framework: a file a provider reads, by URL (downloaded) or by local path.
namespace ESRI.ArcGIS.Mapping.Core
{
    public class DataFile
    {
        public bool IsUrl { get; set; }

        public string Path { get; set; }
    }
}
