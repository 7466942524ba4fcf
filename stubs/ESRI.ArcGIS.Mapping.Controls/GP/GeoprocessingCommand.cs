// Stand-in for the mapping framework's geoprocessing tool command (runs a configured geoprocessing task). It keeps its configuration (the task and its parameters) as text; running the task happens in the view (a renderer, not rebuilt).
namespace ESRI.ArcGIS.Mapping.GP
{
    using System;
    using System.Windows.Input;
    using ESRI.ArcGIS.Client.Extensibility;

    public class GeoprocessingCommand : ICommand, ISupportsConfiguration
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            ExecutedCount++;
        }

        public int ExecutedCount { get; private set; }

        private string configuration;

        public void Configure()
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
