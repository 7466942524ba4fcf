/*
 * Edits a ribbon button: its label, description, icon and the ICommand type it runs. Loading binds
 * the RibbonControl and, once extensions are loaded, fills the dropdown with the exported ICommand
 * types plus PrintCommand and GeoprocessingCommand, then reselects the type recorded in
 * CommandValueId. CommandInstance supplies one command object per selected type. It reuses the
 * entry in RibbonCommandHelper's InitializedCommands when the types match, so Configure and Ok act
 * on the same object. Ok validates the label, copies the text fields, rewrites the control's
 * command metadata and stores the instance under "{ID}.Command" before raising OkClicked.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.GP;
using System.Windows.Browser;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class RibbonControlConfig : UserControl
    {
        /// <summary>
        /// The <see cref="RibbonControl"/> object that represents the control being configured.
        /// </summary>
        public RibbonControl RibbonControl { get; set; }

        /// <summary>
        /// The three URLs are handed to the ImageFileBrowser when Browse first creates it; changing
        /// them later does not reach that existing browser.
        /// </summary>
        public string RootSiteUrl { get; set; }
        public string SiteUrl { get; set; }
        public string WebAppUrl { get; set; }
        public ExtensionsDataManager ExtensionsDataManager { get; set; }
        /// <summary>
        /// Sorted list behind cbxCommands, assigned in OnExtensionsLoaded just before
        /// setSelectedItem reads it.
        /// </summary>
        private List<Type> ExtensionCommandTypes { get; set; }

        /// <summary>
        /// Cache behind CommandInstance; it is replaced whenever its type no longer equals the
        /// selected type.
        /// </summary>
        private ICommand commandInstance;
        private ICommand CommandInstance
        {
            get
            {
                // The instance is rebuilt only when the cache is empty or holds another type, so a
                // configured instance survives repeated reads while the selection stays the same.
                if (commandInstance == null || commandInstance.GetType() != cbxCommands.SelectedItem as Type)
                {
                    string commandKey = string.Format("{0}.Command", RibbonControl.ID);
                    // An instance already registered for this control is preferred, which keeps
                    // settings made through an earlier configuration.
                    if (RibbonCommandHelper.Instance.InitializedCommands.ContainsKey(commandKey))
                        commandInstance = RibbonCommandHelper.Instance.InitializedCommands[commandKey];

                    // Falls back to a fresh instance when the registered one is missing or of
                    // another type; for example, switching from PrintCommand to
                    // GeoprocessingCommand discards the registered PrintCommand here.
                    if (commandInstance == null || commandInstance.GetType() != cbxCommands.SelectedItem as Type)
                        commandInstance = Activator.CreateInstance(cbxCommands.SelectedItem as Type) as ICommand;
                }
                return commandInstance;
            }
        }

        public RibbonControlConfig()
        {
            InitializeComponent();
        }
        private void RibbonControlConfig_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a RibbonControl nothing is bound and extensions are not loaded, so the
            // dropdown stays empty.
            if (RibbonControl == null)
                return;

            DataContext = RibbonControl;
            ExtensionsManager.LoadAllExtensions(null, OnExtensionsLoaded, null);
        }

        private void OnExtensionsLoaded(object sender, EventArgs e)
        {
            IEnumerable<Type> behaviors = AssemblyManager.GetExportsForType(typeof(ICommand));
            List<Type> list = new List<Type>();
            list.AddRange(behaviors);
            list.Add(typeof(PrintCommand));
            list.Add(typeof(GeoprocessingCommand));

            // Ordered by short Name for display; the later match uses full type and assembly
            // names.
            ExtensionCommandTypes = list.OrderBy(item => item.Name).ToList();
            cbxCommands.ItemsSource = ExtensionCommandTypes;
            setSelectedItem();
        }

        private void setSelectedItem()
        {
            if (RibbonControl == null || string.IsNullOrEmpty(RibbonControl.CommandValueId))
                return;

            // applyCommandToControl writes CommandValueId as
            // "Type=...;Assembly=...;IsCustomCommand=true" with an optional
            // ";SupportsConfiguration=true", so segments 0 and 1 hold the names compared below.
            string[] values = RibbonControl.CommandValueId.Split(';');
            if (values == null || values.Length < 2)
                return;

            string typename = values[0].Replace("Type=", "");
            string assembly = values[1].Replace("Assembly=", "");

            foreach(Type t in ExtensionCommandTypes)
            {
                // A recorded type that is not in the list finds no match and leaves the dropdown
                // unselected.
                if(t != null && t.FullName == typename && t.Assembly.FullName == assembly)
                {
                    // Setting SelectedItem raises cbxCommands_SelectionChanged, which updates the
                    // Configure button and may fill in the label.
                    cbxCommands.SelectedItem = t;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the metadata that ties the ribbon button to its command. Command, and
        /// QueryCommand for IToggleCommand types, are keyed by the control ID: for example, ID
        /// "btn1" gives "btn1.Command" and "btn1.QueryCommand". Non-toggle types set QueryCommand
        /// to null.
        /// </summary>
        private void applyCommandToControl()
        {
            if (RibbonControl == null)
                return;

            Type type = cbxCommands.SelectedItem as Type;
            if (type == null)
                return;

            RibbonControl.Command = string.Format("{0}.Command", RibbonControl.ID);
            RibbonControl.IsToggleButton = TypeUtils.DoesTypeImplementIToggleCommand(type);
            RibbonControl.QueryCommand = RibbonControl.IsToggleButton ? string.Format("{0}.QueryCommand", RibbonControl.ID) : null;
            RibbonControl.CommandValueId = string.Format("Type={0};Assembly={1};IsCustomCommand=true", type.FullName, type.Assembly.FullName);
            // SupportsConfiguration is stored both as a property and as the last CommandValueId
            // segment, after Type and Assembly.
            RibbonControl.SupportsConfiguration = TypeUtils.DoesTypeImplementISupportsConfiguration(type);
            if (RibbonControl.SupportsConfiguration)
                RibbonControl.CommandValueId += ";SupportsConfiguration=true";

            //This will force the RibbonXml to regenerate with the new values
            RibbonControl.RibbonXml = null;
        }

        private ImageFileBrowser fileBrowser = null;
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // The browser and its two handlers are created once and reused, so each click shows
            // the same window without attaching the handlers again.
            if (fileBrowser == null)
            {
                fileBrowser = new ImageFileBrowser() { WebApplicationUrl = WebAppUrl, RootSiteUrl = RootSiteUrl, SiteUrl = SiteUrl };
                fileBrowser.UrlChosen += (o, args) =>
                    {
                        // The chosen URL only fills the text box; DisplayIcon is set from it when
                        // Ok is clicked.
                        txtImage.Text = args.Url;
                        MapApplication.Current.HideWindow(fileBrowser);
                    };
                fileBrowser.CancelClicked += (o, args) =>
                    {
                        MapApplication.Current.HideWindow(fileBrowser);
                    };
            }
            MapApplication.Current.ShowWindow(Strings.SelectIcon, fileBrowser);
        }

        /// <summary>
        /// Handles the Click event for the btnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (cbxCommands.SelectedItem == null)
            {
                MessageBoxDialog.Show(Strings.MsgSelectCommandFromDropdown, Strings.MsgNoCommandSelected, MessageBoxButton.OK, null, true);
                return;
            }
            // A label is rejected when HTML encoding would change it; for example, "A & B" becomes
            // "A &amp; B". Characters such as <, > and & are therefore refused before anything is
            // written.
            string encode = HttpUtility.HtmlEncode(txtTitle.Text);
            if (encode != txtTitle.Text)
            {
                MessageBoxDialog.Show(Strings.MsgLabelInvalidCharacters, Strings.MsgInvalidLabel, MessageBoxButton.OK,
                                     (a, b) => { txtTitle.Focus(); });
                return;
            }

            if (RibbonControl != null)
            {
                RibbonControl.Title = txtTitle.Text;
                RibbonControl.Description = txtDescription.Text;
                RibbonControl.DisplayIcon = txtImage.Text;
            }

            // Runs after the text fields are copied and before registration, so the Command key it
            // writes matches the key used below.
            applyCommandToControl();

            // Registering CommandInstance under the same "{ID}.Command" key lets later reads of
            // CommandInstance find this object; an existing entry is overwritten rather than added
            // twice.
            string commandKey = string.Format("{0}.Command", RibbonControl.ID);
            if (!RibbonCommandHelper.Instance.InitializedCommands.ContainsKey(commandKey))
                RibbonCommandHelper.Instance.InitializedCommands.Add(commandKey, CommandInstance);
            else
                RibbonCommandHelper.Instance.InitializedCommands[commandKey] = CommandInstance;

            if (OkClicked != null)
                OkClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the SelectionChanged event for the cbxCommands control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void cbxCommands_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Type selectedType = cbxCommands.SelectedItem as Type;
            if (selectedType == null)
                return;

            // Configure is usable only for types that implement ISupportsConfiguration.
            btnConfigure.IsEnabled = TypeUtils.DoesTypeImplementISupportsConfiguration(selectedType);

            object[] members = selectedType.GetCustomAttributes(typeof(DisplayNameAttribute), true);
            if (members != null && members.Length > 0)
            {
                DisplayNameAttribute cmd = members[0] as DisplayNameAttribute;
                // The DisplayNameAttribute name fills the label only when the RibbonControl has no
                // title yet.
                if (cmd != null && !string.IsNullOrEmpty(cmd.Name) && string.IsNullOrEmpty(RibbonControl.Title))
                {
                    txtTitle.Text = cmd.Name;
                }
            }
        }

        /// <summary>
        /// Handles the Click event for the btnConfigure control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            // Configuration runs against CommandInstance, the same object that Ok later registers,
            // so settings made here are kept when Ok follows.
            ShowConfigurationUICommand cmd = new ShowConfigurationUICommand();
            if (cmd.CanExecute(CommandInstance))
                cmd.Execute(CommandInstance);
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
        /// Handles the Click event for the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel itself writes nothing back to the RibbonControl or to InitializedCommands.
            if (CancelClicked != null)
                CancelClicked(this, EventArgs.Empty);
        }
    }
}
