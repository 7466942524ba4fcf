using System;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.Core;
using System.Windows.Browser;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Client.Extensibility;
using System.Windows.Interactivity;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.Controls;
using System.Linq;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class ManageMapBehaviorsControl : UserControl
    {
        #region private variables

        private ObservableCollection<ESRI.ArcGIS.Mapping.Core.ExtensionBehavior> extensionBehaviors;
        private string extensionBehaviorsHiddenFieldClientId;
        private ESRI.ArcGIS.Client.Map Map;
        private ObservableCollection<System.Windows.Interactivity.Behavior<ESRI.ArcGIS.Client.Map>> ExtensionMapBehaviors;

        public event System.EventHandler CloseClicked;

        #endregion

        #region constructors
        public ManageMapBehaviorsControl(ESRI.ArcGIS.Client.Map map, ObservableCollection<System.Windows.Interactivity.Behavior<ESRI.ArcGIS.Client.Map>> extensionMapBehaviors, ObservableCollection<ExtensionBehavior> extensionBehaviors, string extensionBehaviorsHiddenFieldClientId)
        {
            InitializeComponent();
            this.Map = map;
            this.ExtensionMapBehaviors = extensionMapBehaviors;
            this.extensionBehaviors = extensionBehaviors;
            this.extensionBehaviorsHiddenFieldClientId = extensionBehaviorsHiddenFieldClientId;
        }

        #endregion

        #region event handlers

        private void ManagerMapBehaviorsControl_Loaded(object sender, RoutedEventArgs e)
        {
            refreshMapBehaviorsGrid();
        }
        #endregion
        #region private methods

        /// <summary>
        /// A this point, the user has clicked the "Done"/"Cancel" control that will close the UI.
        /// We need to serialize the info identified in this control to a hidden field so that
        /// we can restore the settings in this control upon post back to the server.
        /// </summary>
        private void saveConfiguration()
        {
            if (!String.IsNullOrEmpty(this.extensionBehaviorsHiddenFieldClientId))
            {
                HtmlElement hiddenField = HtmlPage.Document.GetElementById(this.extensionBehaviorsHiddenFieldClientId);
                if (hiddenField != null)
                {
                    if (extensionBehaviors != null)
                    {
                        string jsonString = JsonSerializer.Serialize<List<ExtensionBehavior>>(extensionBehaviors.ToList());
                        hiddenField.SetAttribute("value", jsonString);
                    }
                }
            }
        }

        /// <summary>
        /// Show UI that allows the user to configure a new extension behavior and add it to the list.
        /// </summary>
        private void addExtensionMapBehavior()
        {
            string behaviorId = Guid.NewGuid().ToString();
            ExtensionBehavior mapBehavior = new ExtensionBehavior() { BehaviorId = behaviorId, Title = "", IsEnabled = true };
            var mapBehaviorConfigControl = new MapBehaviorConfigControl{ExtensionBehavior = mapBehavior};

            //Handle Add/Cancel clicked actions on the UI- bubble up the action to the web part view so 
            //that it can update the UI accordingly.
            mapBehaviorConfigControl.OkClicked += (o, e) =>
            {
                if (this.extensionBehaviors == null)
                {
                    extensionBehaviors = new ObservableCollection<ExtensionBehavior>();
                }
                extensionBehaviors.Add(mapBehavior);
                refreshMapBehaviorsGrid();
                MapBehaviorsDataGrid.SelectedIndex = extensionBehaviors.Count - 1;
                addRemoveMapBehavior(mapBehavior, mapBehavior.IsEnabled);
                saveConfiguration();
                MapApplication.Current.HideWindow(mapBehaviorConfigControl);
            };
            mapBehaviorConfigControl.CancelClicked += (o, e) =>
            {
                MapApplication.Current.HideWindow(mapBehaviorConfigControl);
            };

            MapApplication.Current.ShowWindow(ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources.Strings.AddBehavior, mapBehaviorConfigControl, true);
        }

        /// <summary>
        /// Add the map behavior of an extension behavior to the map, or remove it from the map.
        /// </summary>
        private void addRemoveMapBehavior(ExtensionBehavior extensionBehavior, bool add)
        {
            if (Map == null)
                return;

            var behaviors = Interaction.GetBehaviors(Map);

            if (behaviors == null)
                return;

            Behavior<Map> mapBehavior = extensionBehavior.MapBehavior;
            if (mapBehavior == null)
            {
                mapBehavior = getMapBehaviorForExtensionBehavior(extensionBehavior);
                extensionBehavior.MapBehavior = mapBehavior;
            }

            if (mapBehavior == null)
                return;

            if (add)
            {
                if (!behaviors.Contains(mapBehavior))
                    behaviors.Add(mapBehavior);
            }
            else
            {
                behaviors.Remove(mapBehavior);
            }
        }

        private Behavior<Map> getMapBehaviorForExtensionBehavior(ExtensionBehavior extensionBehavior)
        {
            return ESRI.ArcGIS.Mapping.Controls.View.Instance.getMapBehaviorForExtensionBehavior(extensionBehavior);
        }

        /// <summary>
        /// Refresh the extension behavior grid on the page
        /// </summary>
        private void refreshMapBehaviorsGrid()
        {
            if (this.extensionBehaviors == null || this.extensionBehaviors.Count < 1)
            {
                MapBehaviorsDataGrid.Visibility = Visibility.Collapsed;
                NoBehaviorsLabel.Visibility = Visibility.Visible;
            }
            else
            {
                MapBehaviorsDataGrid.Visibility = Visibility.Visible;
                NoBehaviorsLabel.Visibility = Visibility.Collapsed;
                MapBehaviorsDataGrid.ItemsSource = null;
                MapBehaviorsDataGrid.ItemsSource = extensionBehaviors;
            }
        }

        #endregion

        #region UI event handlers

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            addExtensionMapBehavior();
        }

        /// <summary>
        /// Move Behavior Down
        /// </summary>
        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            var selected = MapBehaviorsDataGrid.SelectedItem as ExtensionBehavior;
            if (selected == null)
                return;

            var oldPosition = extensionBehaviors.IndexOf(selected);
            if (oldPosition < 0 || oldPosition >= extensionBehaviors.Count - 1)
                return;

            ExtensionBehavior temp = extensionBehaviors.ElementAtOrDefault(oldPosition);
            if (temp != null)
            {
                extensionBehaviors.Remove(temp);
                extensionBehaviors.Insert(oldPosition + 1, temp);
                refreshMapBehaviorsGrid();
                MapBehaviorsDataGrid.SelectedIndex = oldPosition + 1;
            }

            // Save after making a change to the behaviors list so that settings are stored on the hidden field
            saveConfiguration();
        }

        /// <summary>
        /// Move Behavior Up
        /// </summary>
        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            var selected = MapBehaviorsDataGrid.SelectedItem as ExtensionBehavior;
            if (selected == null)
                return;

            var oldPosition = extensionBehaviors.IndexOf(selected);
            if (oldPosition < 1)
                return;

            ExtensionBehavior temp = extensionBehaviors.ElementAtOrDefault(oldPosition);
            if (temp != null)
            {
                extensionBehaviors.Remove(temp);
                extensionBehaviors.Insert(oldPosition - 1, temp);
                refreshMapBehaviorsGrid();
                MapBehaviorsDataGrid.SelectedIndex = oldPosition - 1;
            }

            // Save after making a change to the behaviors list so that settings are stored on the hidden field
            saveConfiguration();
        }

        private void Configure_Click(object sender, RoutedEventArgs e)
        {
            var selected = MapBehaviorsDataGrid.SelectedItem as ExtensionBehavior;
            if (selected != null)
            {
                //If a reference to an extension behavior in memory is missing (i.e. remove/addback existing behavior using the UI),
                //check first in the list of instantitated behaviors off the map.
                if (selected.MapBehavior == null)
                {
                    selected.MapBehavior = getMapBehaviorForExtensionBehavior(selected);
                }

                ISupportsConfiguration config = selected.MapBehavior as ISupportsConfiguration;
                if (config != null)
                    config.Configure();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var selected = MapBehaviorsDataGrid.SelectedItem as ExtensionBehavior;
            if (selected != null)
            {
                extensionBehaviors.Remove(selected);
                addRemoveMapBehavior(selected, false);
                refreshMapBehaviorsGrid();
                enableDisableToolbarButtons();

                // Save after making a change to the behaviors list so that settings are stored on the hidden field
                saveConfiguration();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            saveConfiguration();

            if (CloseClicked != null)
            {
                CloseClicked(this, EventArgs.Empty);
            }
        }

        private void MapBehavior_EnabledDisabled(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var behavior = checkBox.DataContext as ExtensionBehavior;
                if (behavior == null)
                    return;

                behavior.IsEnabled = checkBox.IsChecked.Value;
                addRemoveMapBehavior(behavior, checkBox.IsChecked.Value);

                // Save after making a change to the behaviors list so that settings are stored on the hidden field
                saveConfiguration();
            }
        }

        #endregion

        private void MapBehaviorsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            enableDisableToolbarButtons();
        }

        private void enableDisableToolbarButtons()
        {
            var selected = MapBehaviorsDataGrid.SelectedItem as ExtensionBehavior;
            if (selected != null)
            {
                btnConfigure.IsEnabled = btnDelete.IsEnabled = true;
                if (extensionBehaviors.IndexOf(selected) > 0)
                {
                    btnMoveUp.IsEnabled = true;
                }
                else
                {
                    btnMoveUp.IsEnabled = false;
                }

                if (extensionBehaviors.IndexOf(selected) < extensionBehaviors.Count - 1)
                {
                    btnMoveDown.IsEnabled = true;
                }
                else
                {
                    btnMoveDown.IsEnabled = false;
                }

                //If a reference to an extension behavior in memory is missing (i.e. remove/add back existing behavior using the UI),
                //check first in the list of instantiated behaviors off the map.
                if (selected.MapBehavior == null)
                {
                    selected.MapBehavior = getMapBehaviorForExtensionBehavior(selected);
                }

                ISupportsConfiguration config = selected.MapBehavior as ISupportsConfiguration;
                if (config != null)
                {
                    btnConfigure.IsEnabled = true;
                }
                else
                {
                    btnConfigure.IsEnabled = false;
                }
            }
            else
            {
                btnMoveDown.IsEnabled = btnMoveUp.IsEnabled = btnConfigure.IsEnabled = btnDelete.IsEnabled = false;
            }
        }
    }
}
