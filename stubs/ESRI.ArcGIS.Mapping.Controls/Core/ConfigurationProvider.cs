// Stand-in for the mapping framework: gives the map configuration document; on the server, the default embedded in the framework.
namespace ESRI.ArcGIS.Mapping.Core
{
    public class ConfigurationProvider
    {
        public virtual string GetConfiguration()
        {
            return EmbeddedFile.Read("MapConfiguration.xaml");
        }
    }
}
