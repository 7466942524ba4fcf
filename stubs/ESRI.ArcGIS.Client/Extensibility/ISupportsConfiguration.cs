// Stand-in for the mapping client API's application extensibility: an extension that can be configured and keeps its configuration as text.
namespace ESRI.ArcGIS.Client.Extensibility
{
    public interface ISupportsConfiguration
    {
        void Configure();

        void LoadConfiguration(string configData);

        string SaveConfiguration();
    }
}
