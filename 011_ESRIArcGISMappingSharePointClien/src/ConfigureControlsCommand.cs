/*
 * Ribbon command of the "Configurable Controls" group: shows the Configure Controls window, which
 * lists the map view's commands that can be configured; choosing one configures it.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.Controls;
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
                ListBox controlList = configureControlsControl.ControlList;
                controlList.SelectionChanged += (o, e) =>
                {
                    ListBoxItem item = controlList.SelectedItem as ListBoxItem;
                    if (item != null)
                    {
                        controlList.SelectedItem = null;
                        ((ISupportsConfiguration)item.Tag).Configure();
                    }
                };
            }
            if (View.Instance != null)
            {
                configureControlsControl.ControlList.ItemsSource = View.Instance.ExtensionCommands.OfType<ISupportsConfiguration>()
                    .Select(c => new ListBoxItem { Content = c.GetType().Name, Tag = c }).ToList();
            }
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Strings.ConfigureControls, configureControlsControl, false, null, null, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
        }
        #endregion
    }
}
