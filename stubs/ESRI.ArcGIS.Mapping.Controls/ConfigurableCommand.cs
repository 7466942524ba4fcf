// Stand-in for the mapping framework: what its configurable tool commands share. The command keeps its configuration as
// text; it runs in the view (ViewActionCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    using ESRI.ArcGIS.Client.Extensibility;

    public abstract class ConfigurableCommand : ViewActionCommand, ISupportsConfiguration
    {
        private string configuration;

        public virtual void Configure()
        {
        }

        public void LoadConfiguration(string configData)
        {
            configuration = configData;
        }

        public string SaveConfiguration()
        {
            return configuration;
        }
    }
}
