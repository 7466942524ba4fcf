/*
 * The Add Tool dialog: the user picks a tab and one of its groups, then configures the new ribbon
 * control (command, label, description, icon) in the embedded control editor. On OK the control
 * joins the group and the allowed controls, and OkClicked is raised so the command saves the
 * ribbon configuration; a command type fixed by the caller (Add Geoprocessing Tool) cannot be
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class AddToolControl : UserControl
    {
        /// <summary>
        /// Backing field for CommandInstance; the cancel handler compares it with the registered
        /// entry before removing anything.
        /// </summary>
        private ICommand commandInstance;

        public AddToolControl()
        {
            InitializeComponent();
            controlConfig.OkClicked += controlConfig_OkClicked;
            controlConfig.CancelClicked += controlConfig_CancelClicked;
        }

        /// <summary>
        /// Supplies the tabs listed on load; when it is null the tab and group lists stay empty and
        /// OK stops at the missing-group message.
        /// </summary>
        public RibbonConfiguration RibbonConfiguration { get; set; }

        public RibbonControl RibbonControl
        {
            get { return controlConfig.RibbonControl; }
            set { controlConfig.RibbonControl = value; }
        }

        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the dialog is shown.
        /// </summary>
        public bool DisallowCommandChange { get; set; }

        public List<RibbonControl> AllowedControls { get; set; }

        public string RootSiteUrl
        {
            get { return controlConfig.RootSiteUrl; }
            set { controlConfig.RootSiteUrl = value; }
        }

        public string SiteUrl
        {
            get { return controlConfig.SiteUrl; }
            set { controlConfig.SiteUrl = value; }
        }

        public string WebAppUrl
        {
            get { return controlConfig.WebAppUrl; }
            set { controlConfig.WebAppUrl = value; }
        }

        public ExtensionsDataManager ExtensionDataManager
        {
            get { return controlConfig.ExtensionsDataManager; }
            set { controlConfig.ExtensionsDataManager = value; }
        }

        public string OkButtonText { get; set; }

        public string Sharepointserverversion { get; set; }

        /// <summary>
        /// The command the new control runs, when the caller fixes it; the control editor then uses this instance.
        /// </summary>
        public ICommand CommandInstance
        {
            get { return commandInstance; }
            set
            {
                commandInstance = value;
                // Registration happens only if RibbonControl is already set, so callers must
                // assign RibbonControl first; otherwise the instance is stored but not registered.
                if (commandInstance != null && RibbonControl != null && RibbonCommandHelper.Instance != null)
                {
                    Type type = commandInstance.GetType();
                    RibbonControl.CommandValueId = string.Format("Type={0};Assembly={1}", type.FullName, type.Assembly.FullName);
                    // The indexer adds or replaces the entry under this control's key, so a later
                    // instance for the same control ID overwrites the earlier one.
                    RibbonCommandHelper.Instance.InitializedCommands[commandKey] = commandInstance;
                }
            }
        }

        private string commandKey
        {
            // An ID of Tool1 gives Tool1.Command; RibbonControl must be non-null whenever this is
            // read.
            get { return string.Format("{0}.Command", RibbonControl.ID); }
        }

        public event EventHandler OkClicked;

        public event EventHandler CancelClicked;

        private void AddToolControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings are applied at load, so changes made after the dialog is shown are not
            // picked up.
            controlConfig.cbxCommands.IsEnabled = !DisallowCommandChange;
            if (!string.IsNullOrEmpty(OkButtonText))
            {
                controlConfig.btnOk.Content = OkButtonText;
            }
            cbxTabs.ItemsSource = RibbonConfiguration != null ? RibbonConfiguration.Tabs : null;
            // Picks the first tab only when nothing is selected yet, which fills the group list
            // through the SelectionChanged handler.
            if (cbxTabs.Items.Count > 0 && cbxTabs.SelectedIndex < 0)
            {
                cbxTabs.SelectedIndex = 0;
            }
        }

        private void cbxTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RibbonTab tab = cbxTabs.SelectedItem as RibbonTab;
            // Changing tabs replaces the group list and selects its first group, so OK has a
            // target by default; a tab without groups leaves no group selected.
            cbxGroups.ItemsSource = tab != null ? tab.Groups : null;
            if (cbxGroups.Items.Count > 0)
            {
                cbxGroups.SelectedIndex = 0;
            }
        }

        private void controlConfig_OkClicked(object sender, EventArgs e)
        {
            RibbonGroup group = cbxGroups.SelectedItem as RibbonGroup;
            // With no group the message is shown, nothing is added and OkClicked is not raised.
            if (group == null)
            {
                MessageBoxDialog.Show(Strings.MsgRibbonGroupAvailableForSelection, Strings.MsgInvalidRibbonGroupSelected, MessageBoxButton.OK, null, true);
                return;
            }

            RibbonControl.Parent = group;
            RibbonControl.IsAllowed = true;
            if (group.Controls == null)
            {
                group.Controls = new List<RibbonControl>();
            }
            group.Controls.Add(RibbonControl);
            // The ID check keeps duplicates out of the allowed list; the group's own list is added
            // to without such a check.
            if (AllowedControls != null && AllowedControls.FirstOrDefault(c => c.ID == RibbonControl.ID) == null)
            {
                AllowedControls.Add(RibbonControl);
            }

            if (OkClicked != null)
            {
                OkClicked(this, EventArgs.Empty);
            }
        }

        private void controlConfig_CancelClicked(object sender, EventArgs e)
        {
            ICommand registered;
            // Removes the registration only if the entry under this key is still this dialog's
            // instance, so a command registered later under the same key stays.
            if (commandInstance != null && RibbonCommandHelper.Instance != null
                && RibbonCommandHelper.Instance.InitializedCommands.TryGetValue(commandKey, out registered) && registered == commandInstance)
            {
                RibbonCommandHelper.Instance.InitializedCommands.Remove(commandKey);
            }

            if (CancelClicked != null)
            {
                CancelClicked(this, EventArgs.Empty);
            }
        }
    }
}
