// Stand-in for the mapping framework's command that shows an extension's configuration dialog. It can run for an extension that supports configuration, and asks it to configure itself.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;
    using ESRI.ArcGIS.Client.Extensibility;

    public class ShowConfigurationUICommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return parameter is ISupportsConfiguration;
        }

        public void Execute(object parameter)
        {
            ISupportsConfiguration configurable = parameter as ISupportsConfiguration;
            if (configurable != null)
                configurable.Configure();
        }
    }
}
