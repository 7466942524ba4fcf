/*
 * Ribbon command of the "Configurable Controls" group: shows the Configure Controls window.
 */
using System;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class ConfigureControlsCommand : System.Windows.Input.ICommand
    {
        private ConfigureControlsControl configureControlsControl;

        #region ICommand
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (configureControlsControl == null)
            {
                configureControlsControl = new ConfigureControlsControl();
            }
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Strings.ConfigureControls, configureControlsControl, false, null, null, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
        }
        #endregion
    }
}
