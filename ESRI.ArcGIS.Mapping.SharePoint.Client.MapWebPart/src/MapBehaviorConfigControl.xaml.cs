/*
 * Lets the user pick a map behavior type for an ExtensionBehavior and writes that choice back to
 * it. On load the control binds to the ExtensionBehavior and asks ExtensionsManager to load
 * extensions. The callback fills the dropdown with the exported Behavior<Map> types plus
 * ShowCoordinatesBehavior and IdentifyBehavior, then reselects the type recorded in
 * CommandValueId. Picking a type may prefill the title from its DisplayNameAttribute. Ok copies
 * the title and enabled state, then instantiates the selected type and rewrites Command,
 * CommandValueId and MapBehavior before raising OkClicked; Cancel only raises CancelClicked.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.Controls;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Mapping.Core;
using System.Windows.Interactivity;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.Identify;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class MapBehaviorConfigControl : UserControl
    {
        /// <summary>
        /// The <see cref="ExtensionBehavior" /> object that represents the behavior being configured.
        /// </summary>
        public ExtensionBehavior ExtensionBehavior { get; set; }

        /// <summary>
        /// Sorted list behind cbxBehaviors, assigned in OnExtensionsLoaded just before
        /// setSelectedItem reads it.
        /// </summary>
        private List<Type> MapBehaviorTypes { get; set; }

        public MapBehaviorConfigControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when the Ok button is clicked.
        /// </summary>
        public event EventHandler OkClicked;
        /// <summary>
        /// Occurs when the Cancel button is clicked.
        /// </summary>
        public event EventHandler CancelClicked;

        /// <summary>
        /// Handles the Click event for the btnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Type behaviorType = cbxBehaviors.SelectedItem as Type;
            // With no selection the handler stops after the message, so ExtensionBehavior is left
            // untouched and OkClicked is not raised.
            if (behaviorType == null)
            {
                MessageBoxDialog.Show(Strings.MsgSelectMapBehaviorFromDropdown, Strings.MsgNoBehaviorSelected, MessageBoxButton.OK, null, true);
                return;
            }

            if (ExtensionBehavior != null)
            {
                // Title and IsEnabled are written before applyBehavior runs, so they are kept even
                // when the selected type does not yield a Behavior<Map>.
                ExtensionBehavior.Title = txtTitle.Text;
                ExtensionBehavior.IsEnabled = cbxIsEnabled.IsChecked.Value;
            }

            applyBehavior();

            // Raised only after the ExtensionBehavior has been updated, so handlers see the new
            // values.
            if (OkClicked != null)
                OkClicked(this, EventArgs.Empty);
        }
        /// <summary>
        /// Handles the Click event for the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClicked != null)
                CancelClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates an instance of the selected type with its parameterless constructor. If that
        /// instance is a Behavior&lt;Map&gt;, it records how to find the type again: Command
        /// becomes "{BehaviorId}.Command", and CommandValueId holds the type and assembly full
        /// names. Any other instance leaves the ExtensionBehavior unchanged.
        /// </summary>
        private void applyBehavior()
        {
            if (ExtensionBehavior == null)
                return;

            Type behaviorType = cbxBehaviors.SelectedItem as Type;
            if (behaviorType == null)
                return;

            Behavior<ESRI.ArcGIS.Client.Map> behavior = Activator.CreateInstance(behaviorType) as Behavior<ESRI.ArcGIS.Client.Map>;
            if (behavior != null)
            {
                ExtensionBehavior.Command = string.Format("{0}.Command", ExtensionBehavior.BehaviorId);
                ExtensionBehavior.CommandValueId = string.Format("Type={0};Assembly={1};IsCustomBehavior=true", behaviorType.FullName, behaviorType.Assembly.FullName);
                // The SupportsConfiguration segment is appended last, so the first two segments
                // stay Type and Assembly, as setSelectedItem expects.
                if (TypeUtils.DoesTypeImplementISupportsConfiguration(behaviorType))
                    ExtensionBehavior.CommandValueId += ";SupportsConfiguration=true";

                ExtensionBehavior.MapBehavior = behavior;
            }
        }

        private void MapBehaviorConfig_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = ExtensionBehavior;
            // OnExtensionsLoaded is the completion callback; the dropdown has no items until it
            // runs.
            ExtensionsManager.LoadAllExtensions(null, OnExtensionsLoaded, null);
        }

        private void OnExtensionsLoaded(object sender, EventArgs e)
        {
            IEnumerable<Type> behaviors = AssemblyManager.GetExportsForType(typeof (Behavior<ESRI.ArcGIS.Client.Map>));
            List<Type> list = new List<Type>();
            list.AddRange(behaviors);
            list.Add(typeof(ShowCoordinatesBehavior));
            list.Add(typeof(IdentifyBehavior));

            // Sorted by short Name for display; the later match against CommandValueId uses full
            // names, so same-named types from different namespaces stay distinguishable.
            MapBehaviorTypes = list.OrderBy(item => item.Name).ToList();
            cbxBehaviors.ItemsSource = MapBehaviorTypes;
            setSelectedItem();
        }

        private void setSelectedItem()
        {
            if (ExtensionBehavior == null || string.IsNullOrEmpty(ExtensionBehavior.CommandValueId))
                return;

            // Only the first two ';' segments are read, and a trailing IsCustomBehavior or
            // SupportsConfiguration segment is ignored.
            string[] values = ExtensionBehavior.CommandValueId.Split(';');
            if (values == null || values.Length < 2)
                return;

            // Example: "Type=NS.MyBehavior;Assembly=MyLib, Culture=neutral;IsCustomBehavior=true"
            // gives typename "NS.MyBehavior" and assembly "MyLib, Culture=neutral".
            string typename = values[0].Replace("Type=", "");
            string assembly = values[1].Replace("Assembly=", "");

            foreach (Type t in MapBehaviorTypes)
            {
                // Both the full name and the assembly must match; if the recorded type is not in
                // the list, nothing is selected.
                if (t != null && t.FullName == typename && t.Assembly.FullName == assembly)
                {
                    // Setting SelectedItem raises cbxBehaviors_SelectionChanged, which may fill in
                    // the title.
                    cbxBehaviors.SelectedItem = t;
                    break;
                }
            }
        }

        private void cbxBehaviors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Type selectedType = cbxBehaviors.SelectedItem as Type;
            if (selectedType == null)
                return;

            object[] members = selectedType.GetCustomAttributes(typeof(DisplayNameAttribute), true);
            if (members != null && members.Length > 0)
            {
                DisplayNameAttribute cmd = members[0] as DisplayNameAttribute;
                // The display name fills the title only when ExtensionBehavior has no title yet,
                // so a saved title is not overwritten.
                if (cmd != null && !string.IsNullOrEmpty(cmd.Name) && string.IsNullOrEmpty(ExtensionBehavior.Title))
                {
                    txtTitle.Text = cmd.Name;
                }
            }
        }
    }
}
