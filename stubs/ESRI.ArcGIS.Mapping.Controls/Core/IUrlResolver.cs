// Stand-in for the mapping framework: turns a relative image or resource address into one the application can load.
namespace ESRI.ArcGIS.Mapping.Core
{
    public interface IUrlResolver
    {
        string ResolveUrl(string url);
    }
}
