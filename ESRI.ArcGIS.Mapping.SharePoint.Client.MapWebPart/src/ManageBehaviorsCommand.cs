/*
 * Shows a floating window for managing the map's extension behaviors. The
 * ManageMapBehaviorsControl is built on the first Execute from the map, both behavior collections
 * and the hidden-field id, and is then kept and shown again on later calls. The control's Close
 * button hides the window. CanExecute always returns true.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.Core;
using System.Windows.Interactivity;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
	public class ManageBehaviorsCommand : System.Windows.Input.ICommand
	{
		private ObservableCollection<ExtensionBehavior> ExtensionBehaviors;
		private string ExtensionBehaviorsHiddenFieldClientId;
		private Map Map;
		private ObservableCollection<Behavior<Map>> ExtensionMapBehaviors;
		/// <summary>
		/// The control is cached here, so any edits it holds stay in place between openings.
		/// </summary>
		private ManageMapBehaviorsControl manageBehaviors;

		public ManageBehaviorsCommand(
			Map map,
			ObservableCollection<Behavior<Map>> extensionMapBehaviors,
			ObservableCollection<ExtensionBehavior> extensionBehaviors,
			string extensionBehaviorsHiddenFieldClientId)
		{
			this.Map = map;
			this.ExtensionMapBehaviors = extensionMapBehaviors;
			this.ExtensionBehaviors = extensionBehaviors;
			this.ExtensionBehaviorsHiddenFieldClientId = extensionBehaviorsHiddenFieldClientId;
		}

        #region ICommand
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            // The Close handler is attached only when the control is created, so showing the
            // window again does not add duplicate handlers.
            if (manageBehaviors == null)
            {
                manageBehaviors = new ManageMapBehaviorsControl(this.Map, this.ExtensionMapBehaviors, this.ExtensionBehaviors, this.ExtensionBehaviorsHiddenFieldClientId);
                manageBehaviors.CloseClicked += (o, e) =>
                    {
                        ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.HideWindow(manageBehaviors);
                    };
            }
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Resources.Strings.ManageBehaviors, manageBehaviors, false, null, null, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
        }

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler canExecuteChanged = this.CanExecuteChanged;
            if (canExecuteChanged != null)
            {
                canExecuteChanged(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
