/*
 * Ribbon command of the "Configurable Controls" group: shows the Configure Controls window, which
 * lists the ribbon's commands that can be configured (those whose configuration is saved); choosing
 * one configures it.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class ConfigureControlsCommand : System.Windows.Input.ICommand
    {
        /// <summary>
        /// Created on the first Execute and reused afterwards, so the selection handler is attached
        /// only once.
        /// </summary>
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
                        // Clearing the selection lets the same entry be chosen again; the
                        // SelectionChanged this raises finds no item and does nothing.
                        controlList.SelectedItem = null;
                        ((ISupportsConfiguration)item.Tag).Configure();
                    }
                };
            }
            if (RibbonCommandHelper.Instance != null)
            {
                // The list is rebuilt on every Execute from the registered commands. It skips keys
                // ending with ConfigureCommandSuffix and keeps only commands that support
                // configuration, each shown by its type name. If the helper is null, the previous
                // list stays.
                configureControlsControl.ControlList.ItemsSource = RibbonCommandHelper.Instance.InitializedCommands
                    .Where(c => !c.Key.EndsWith(RibbonCommandHelper.ConfigureCommandSuffix, StringComparison.Ordinal))
                    .Select(c => c.Value).OfType<ISupportsConfiguration>()
                    .Select(c => new ListBoxItem { Content = c.GetType().Name, Tag = c }).ToList();
            }
            // The same window instance is shown each time, with whatever list was last assigned.
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Strings.ConfigureControls, configureControlsControl, false, null, null, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
        }
        #endregion
    }
}
