// Stand-in for the mapping framework's print command. It keeps its print configuration (the XML the web part stores) and prints in the view (a renderer, not rebuilt): the stand-in counts the prints.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;
    using ESRI.ArcGIS.Client.Extensibility;

    public class PrintCommand : ICommand, ISupportsConfiguration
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
            ConfigureCount++;
        }

        public int ConfigureCount { get; private set; }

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
