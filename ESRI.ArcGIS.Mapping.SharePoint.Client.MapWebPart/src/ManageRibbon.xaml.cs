/*
 * Presents a ribbon layout as a three-level tree of tabs, groups and controls, and lets the user
 * choose which controls are allowed and add, edit, delete or reorder custom items. On load it
 * walks the RibbonConfiguration and marks each control allowed when its ID is in AllowedControls.
 * It derives a three-state value (true, false or null) for every group and tab from its children
 * and builds one TreeViewItem per model object, with that object as the Header. Checkbox handlers,
 * dialog callbacks and move buttons then change the tree and the model objects side by side;
 * nothing syncs them automatically, so every edit must touch both. After each change
 * saveConfiguration writes AllowedControls as JSON and the configuration as ribbon XML into two
 * hidden HTML fields on the host page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

using System.ComponentModel;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Tasks;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public partial class ManageRibbon : UserControl
    {
        /// <summary>
        /// Model of tabs, groups and controls. Add, delete and move handlers change it in place,
        /// and saveConfiguration turns it into XML with ToRibbonXml(false).
        /// </summary>
        RibbonConfiguration ribbonConfiguration = null;
        /// <summary>
        /// Client id of the hidden page field that holds the allowed-control list as JSON. When it
        /// is empty, that field is neither read nor written.
        /// </summary>
        string ribbonConfigurationHiddenFieldClientId = "";
        /// <summary>
        /// Client id of the hidden page field that receives the ribbon XML. When it is empty, no
        /// XML is written.
        /// </summary>
        string ribbonXmlHiddenFieldClientId = "";
        string RootSiteUrl { get; set; }
        string SiteUrl { get; set; }
        string WebAppUrl { get; set; }
        /// <summary>
        /// Compared with "2013" when building image paths, so that "15/" is inserted after
        /// "/_layouts/".
        /// </summary>
        string Sharepointserverversion { get; set; }

        /// <summary>
        /// Passed to control dialogs. It is also used to delete data stored under "{ID}.Command"
        /// when a custom item is deleted; a null value skips that deletion.
        /// </summary>
        ExtensionsDataManager ExtensionsDataManager { get; set; }

        /// <summary>
        /// The caller's list object is kept and changed directly, so additions and removals here
        /// are visible to whoever passed it in. Entries are matched by ID, through
        /// RibbonControlComparer or ID lookups, never by reference.
        /// </summary>
        List<RibbonControl> AllowedControls;
        /// <summary>
        /// IDs skipped while building the tree. Those controls get no node, their IsAllowed is not
        /// recomputed, and they do not count toward their group's state.
        /// </summary>
        List<string> ExcludedControls { get; set; }
        /// <summary>
        /// Top node of the tree. Its Header is a resource string, not a model object, so handlers
        /// compare against this reference to recognise it. Selecting it makes Add create a tab.
        /// </summary>
        private TreeViewItem rootRibbonConfigurationNode;

        /// <summary>
        /// Only stores its arguments; the tree is built later by the Loaded handler. Each excluded
        /// ID is the web part component id, an underscore, and a fixed command name. For example, a
        /// component id "wp1" gives
        /// "wp1_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.ToolsGroup.AddTool".
        /// </summary>
        public ManageRibbon(RibbonConfiguration ribbonConfiguration, List<RibbonControl> allowedControls, 
            string ribbonConfigurationHiddenFieldClientId,string ribbonXmlHiddenFieldClientId, string webAppUrl, 
            string rootSiteUrl,string siteUrl,
            ExtensionsDataManager extensionsDataManager,
            string webPartComponentId,
            string sharepointserverversion)
        {
            InitializeComponent();
            this.AllowedControls = allowedControls;
            this.ribbonConfiguration = ribbonConfiguration;
            this.ribbonConfigurationHiddenFieldClientId = ribbonConfigurationHiddenFieldClientId;
            this.ribbonXmlHiddenFieldClientId = ribbonXmlHiddenFieldClientId;
            this.WebAppUrl = webAppUrl;
            this.RootSiteUrl = rootSiteUrl;
            this.SiteUrl = siteUrl;
            this.Sharepointserverversion = sharepointserverversion;
            this.ExtensionsDataManager = extensionsDataManager;
            // Three commands are excluded: adding a tool, adding a GP tool, and the command that
            // opens this ribbon manager.
            this.ExcludedControls = new List<string>();
            this.ExcludedControls.Add(webPartComponentId + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.ToolsGroup.AddTool");
            this.ExcludedControls.Add(webPartComponentId + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.ToolsGroup.AddGPTool");
            this.ExcludedControls.Add(webPartComponentId + "_ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.RibbonGroup.ManageRibbon");

        }

        /// <summary>
        /// Reads the JSON list of allowed controls from the hidden field. It returns an empty list,
        /// not null, when the field id is empty, the element is not on the page, or its value is
        /// null or empty; otherwise the value is deserialized as a list of RibbonControl.
        /// </summary>
        private List<RibbonControl> readConfiguredControls()
        {
            if (String.IsNullOrEmpty(this.ribbonConfigurationHiddenFieldClientId))
                return new List<RibbonControl>();

            string ribbonConfigurationString = null;
            HtmlElement kfield = HtmlPage.Document.GetElementById(this.ribbonConfigurationHiddenFieldClientId);

            if (kfield != null)
                ribbonConfigurationString = kfield.GetAttribute("value");

            if (String.IsNullOrEmpty(ribbonConfigurationString))
                return new List<RibbonControl>();

            return JsonSerializer.Deserialize<List<RibbonControl>>(ribbonConfigurationString);
        }

        /// <summary>
        /// Scans the list for a control with the same ID, compared with ==. A null list means
        /// nothing is allowed, and a null controlId matches only entries whose ID is also null.
        /// </summary>
        private bool iscontrolAllowed(List<RibbonControl> list, string controlId)
        {
            if (list == null)
                return false;
            return (null != list.FirstOrDefault(rc => (rc.ID == controlId)));
        }

        /// <summary>
        /// Sets IsAllowed on the AllowedControls entry with this ID and saves. It does nothing, and
        /// does not save, when the list is null or no entry has that ID.
        /// </summary>
        private void setcontrolStatus(string controlId, bool isAllowed)
        {
            if (this.AllowedControls == null)
                return;

            RibbonControl rc = AllowedControls.FirstOrDefault(r => (r.ID == controlId));
            
            if (rc == null)
                return;

            rc.IsAllowed = isAllowed;

            saveConfiguration();
        }

        /// <summary>
        /// Rebuilds the whole tree from ribbonConfiguration, computing allowed states bottom-up. A
        /// group of three counted controls with two allowed becomes null, which makes its tab null.
        /// If all three are allowed the group is true; if none are, it is false.
        /// </summary>
        private void ManageRibbon_Loaded(object sender, RoutedEventArgs e)
        {
            // The link to extension notifications is shown only when the shared panel already
            // holds at least one notification at load time.
            if (NotificationPanel.Instance.Notifications.Count > 0)
                this.lnkExtensionNotifications.Visibility = Visibility.Visible;
            StringResourcesManager stringResourceManager = new StringResourcesManager();

            if (this.ribbonConfiguration != null&&this.ribbonConfiguration.Tabs!=null)
            {
                // Clearing first keeps a repeated Loaded event from adding a second root node.
                this.RibbonConfigurationTree.Items.Clear();

                // The root starts selected, so Add creates a tab until the user selects something
                // else.
                rootRibbonConfigurationNode = new TreeViewItem()
                {
                    Header = stringResourceManager.Get("RibbonConfiguration"),
                    IsExpanded = true,
                    IsSelected = true,
                    HeaderTemplate =  (DataTemplate)this.RootRibbonConfigurationNodeDataTemplate,
                    ItemContainerStyle = this.LayoutRoot.Resources["TreeViewItemStyle"] as Style
                };
                this.RibbonConfigurationTree.Items.Add(rootRibbonConfigurationNode);
                                
                TreeViewItem treeViewItemForTab = null;            
                bool hasNullCheckboxes = false; //flag for a tab if no group has been selected or deselected
                bool IsAllAllowedFalse = true;//flag for a tab, set to false if one of the groups in the tab are allowed on map
                bool IsAllAllowedTrue = true;   //flag for a tab,  set to true if all of the groups in the tab are allowed on map       

                foreach (RibbonTab tab in this.ribbonConfiguration.Tabs)
                {
                    // Custom tabs are given GUID ids by addCustomRibbonTab. This check recognises
                    // them again after the configuration is reloaded, which decides whether they
                    // may be edited or deleted.
                    tab.IsCustomTab =  SharepointUtils.IsGUID(tab.Id);

                    // A tab whose Groups is null gets no node and its IsAllowed is left unchanged.
                    if (tab.Groups != null)
                    {
                        treeViewItemForTab = createTreeViewNodeForRibbonTab(tab);

                        // The tab flags are reset for each tab so one tab's groups do not affect
                        // the next.
                        hasNullCheckboxes = false; //flag for a tab if no group has been selected or deselected
                        IsAllAllowedFalse = true;//flag for a tab, set to false if one of the groups in the tab are allowed on map
                        IsAllAllowedTrue = true;   //flag for a tab,  set to true if all of the groups in the tab are allowed on map

                        TreeViewItem treeViewItemForGroup = null;

                        foreach (RibbonGroup group in tab.Groups)
                        {
                            // Groups are recognised as custom the same way as tabs: by a GUID Id.
                            group.IsCustomGroup = SharepointUtils.IsGUID(group.Id);

                            // A group whose Controls is null gets no node, and it does not affect
                            // its tab's flags.
                            if (group.Controls != null)
                            {
                                treeViewItemForGroup = createTreeViewNodeForRibbonGroup(group);

                                bool hasCheckedControl = false; //flag for a group if one of the controls are allowed on map
                                bool hasAllUncheckedControls = true; //flag for a group if none of the controls are allowed on map
                                bool hasAllCheckedControls = true; //flag for a group if all of the controls are allowed on map
                                
                                TreeViewItem treeViewItemForControl = null; 
                                foreach (RibbonControl rControl in group.Controls)
                                {
                                    // Excluded controls are skipped before any flag is touched, so
                                    // they neither get a node nor change the group's state.
                                    if (this.ExcludedControls.Contains(rControl.ID))
                                        continue;
                                    // IsAllowed is always recomputed from membership in
                                    // AllowedControls, so any value already stored on the control
                                    // is overwritten.
                                    rControl.IsAllowed = iscontrolAllowed(AllowedControls, rControl.ID);

                                    // A control counts as custom when its CommandValueId contains
                                    // "IsCustomCommand=true", ignoring case. A null CommandValueId
                                    // means built-in.
                                    rControl.IsCustomControl = rControl.CommandValueId != null && rControl.CommandValueId.IndexOf("IsCustomCommand=true", StringComparison.OrdinalIgnoreCase) > -1;

                                    //For Custom Controls, if they are allowed on map, but not part of the AllowedControls list, then add the control to the list
                                    if (rControl.IsAllowed  && !AllowedControls.Contains<RibbonControl>(rControl,new RibbonControlComparer()))
                                    {
                                        this.AllowedControls.Add(rControl);
                                    }
                                    // The three flags fold over the counted controls. For controls
                                    // allowed, not allowed: hasChecked ends true, hasAllUnchecked
                                    // false and hasAllChecked false, which selects the mixed
                                    // branch below.
                                    hasCheckedControl = hasCheckedControl || rControl.IsAllowed;
                                    hasAllUncheckedControls = hasAllUncheckedControls && !rControl.IsAllowed;
                                    hasAllCheckedControls = hasAllCheckedControls && rControl.IsAllowed;
                                    
                                    treeViewItemForControl = createTreeViewNodeForControl(rControl);

                                    // Parent links are set here and used by the checkbox handlers
                                    // to update the group and tab. Items created through the add
                                    // dialogs set Parent themselves.
                                    rControl.Parent = group;

                                    ((TreeViewItem)treeViewItemForGroup).Items.Add(treeViewItemForControl);
                                }

                                // The count includes excluded controls. A group whose only
                                // controls are excluded still enters this block with
                                // hasAllUncheckedControls true, becomes false, and clears the
                                // tab's all-true flag. A group with an empty list leaves its
                                // IsAllowed and the tab flags alone.
                                if (group.Controls.Count > 0)
                                {
                                    // All-unchecked is tested first, so it wins in the
                                    // all-excluded case where both "all" flags stay true.
                                    if (hasAllUncheckedControls)
                                    {
                                        group.IsAllowed = false;

                                        IsAllAllowedTrue = false;
                                    }
                                    else if (hasAllCheckedControls)
                                    {
                                        group.IsAllowed = true;
                                        IsAllAllowedFalse = false;
                                    }
                                    else if (hasCheckedControl)
                                    {
                                        // null is the indeterminate state the group checkbox shows
                                        // when only some of its controls are allowed.
                                        group.IsAllowed = null;

                                        hasNullCheckboxes = true;

                                        IsAllAllowedFalse = false;
                                        IsAllAllowedTrue = false;
                                    }
                                }

                                // Needed by RibbonTabGroupNode_Checked and
                                // RibbonTabGroupNode_UnChecked, which read group.Parent.Groups.
                                group.Parent = tab;

                                ((TreeViewItem)treeViewItemForTab).Items.Add(treeViewItemForGroup);
                            }
                        }

                        // The all-true test comes first, so a tab with no counted groups, where
                        // neither flag was cleared, ends up true.
                        if (IsAllAllowedTrue)
                        {
                            tab.IsAllowed = true;
                        }						
                        else if (IsAllAllowedFalse)
                        {
                            tab.IsAllowed = false;
                        }
                        else if (hasNullCheckboxes)
                        {
                            tab.IsAllowed = null;
                        }

                        // Tabs are added to the root only after all their groups are built.
                        this.rootRibbonConfigurationNode.Items.Add(treeViewItemForTab);
                    }
                }
            }

            // Caps the list height at the root visual's height minus 220 and never lets it fall
            // below 100. With a 600-pixel-high root the cap is 380; with a 250-pixel root it would
            // be 30 and is raised to 100. A MaxHeight already under the cap is left as is.
            if (RibbonTreeScrollViewer.MaxHeight > (Application.Current.RootVisual.RenderSize.Height - 220))
                RibbonTreeScrollViewer.MaxHeight = Application.Current.RootVisual.RenderSize.Height - 220;
            if (RibbonTreeScrollViewer.MaxHeight < 100)
                RibbonTreeScrollViewer.MaxHeight = 100;
        }       

        /// <summary>
        /// Each node's Header is the model object itself. The Add, Delete, Edit and Move handlers
        /// cast Header back to RibbonTab, RibbonGroup or RibbonControl to learn the node's level,
        /// so Header must stay the model object.
        /// </summary>
        private TreeViewItem createTreeViewNodeForControl(RibbonControl control)
        {
            TreeViewItem tv = new TreeViewItem()
            {
                Header = control,
                HeaderTemplate = this.RibbonControlNodeDataTemplate,
                ItemContainerStyle = this.LayoutRoot.Resources["TreeViewItemStyle"] as Style,
            };
            return tv;
        }

        /// <summary>
        /// Same pattern as the control node, with the group template, so the group checkbox binds
        /// to the RibbonGroup.
        /// </summary>
        private TreeViewItem createTreeViewNodeForRibbonGroup(RibbonGroup group)
        {
            TreeViewItem tv = new TreeViewItem()
            {
                Header = group,
                HeaderTemplate = this.RibbonTabGroupNodeDataTemplate,
                ItemContainerStyle = this.LayoutRoot.Resources["TreeViewItemStyle"] as Style,
            };
            return tv;
        }

        /// <summary>
        /// Same pattern again, with the tab template. It is used both on load and when a new tab is
        /// confirmed.
        /// </summary>
        private TreeViewItem createTreeViewNodeForRibbonTab(RibbonTab tab)
        {
           TreeViewItem tv = new TreeViewItem()
            {
                Header = tab,
                HeaderTemplate = this.RibbonTabNodeDataTemplate,
                ItemContainerStyle = this.LayoutRoot.Resources["TreeViewItemStyle"] as Style            
                
            };
            return tv;
        }

        /// <summary>
        /// Raised by Close_Click. This control does not close itself; whoever hosts it subscribes
        /// and removes it.
        /// </summary>
        public event EventHandler CloseClicked;

        /// <summary>
        /// Writes the current state to the host page. The whole AllowedControls list goes to one
        /// field as JSON and the whole configuration goes to the other as XML. Each write is
        /// skipped when its field id is empty or its element is missing, and the XML is also
        /// skipped when the configuration is null. Callers must finish changing the list and model
        /// before calling, because nothing is written incrementally.
        /// </summary>
        private void saveConfiguration()
        {
            HtmlElement kfield = null;

            if (!String.IsNullOrEmpty(this.ribbonConfigurationHiddenFieldClientId))
            {
                kfield = HtmlPage.Document.GetElementById(this.ribbonConfigurationHiddenFieldClientId);

                if (kfield != null)
                {
                    String ribbonString = JsonSerializer.Serialize(AllowedControls);

                    kfield.SetAttribute("value", ribbonString);
                }
            }


            if (!String.IsNullOrEmpty(this.ribbonXmlHiddenFieldClientId))
            {
                kfield = HtmlPage.Document.GetElementById(this.ribbonXmlHiddenFieldClientId);
                if (kfield != null && this.ribbonConfiguration != null)
                {
                    var Xml = this.ribbonConfiguration.ToRibbonXml(false);
                    kfield.SetAttribute("value", Xml);
                }
            }
            
            return;
        }

        /// <summary>
        /// Handles the tab checkbox becoming checked. The sender's DataContext is the RibbonTab
        /// bound by the tab template. The tab, every group and every control under it become
        /// allowed, and each control is added to AllowedControls unless an entry with the same ID
        /// already exists.
        /// </summary>
        private void RibbonTabNode_Checked(object sender, RoutedEventArgs e)
        {           
            FrameworkElement chk = sender as FrameworkElement;
            if (chk == null)
                return;
            RibbonTab tab = chk.DataContext as RibbonTab;
            // Null-Groups tabs and senders without a tab are ignored without saving.
            if (tab == null || tab.Groups == null)
                return;

            tab.IsAllowed = true;

            foreach (RibbonGroup group in tab.Groups)
            {
                if (group == null)
                    continue;

                group.IsAllowed = true;

                if (group.Controls == null)
                    continue;

                foreach (RibbonControl control in group.Controls)
                {
                    // The ID comparer keeps AllowedControls free of duplicate IDs when the same
                    // tab is checked more than once.
                    if (!AllowedControls.Contains<RibbonControl>(control,new RibbonControlComparer()))
                    {
                        AllowedControls.Add(control);
                    }
                    control.IsAllowed = true;
                }
            }

            saveConfiguration();
        }

        /// <summary>
        /// Mirror of RibbonTabNode_Checked. Everything under the tab becomes not allowed, and for
        /// each control the first AllowedControls entry with its ID is removed.
        /// </summary>
        private void RibbonTabNode_UnChecked(object sender, RoutedEventArgs e)
        {
            FrameworkElement chk = sender as FrameworkElement;
            if (chk == null)
                return;
            RibbonTab tab = chk.DataContext as RibbonTab;
            if (tab == null || tab.Groups == null)
                return;

            tab.IsAllowed = false;

            foreach (RibbonGroup group in tab.Groups)
            {
                if (group == null)
                    continue;

                group.IsAllowed = false;

                if (group.Controls == null)
                    continue;

                foreach (RibbonControl control in group.Controls)
                {
                    // The lookup is by ID, not reference, so the entry removed may be a different
                    // object from the tree's control. Examples are an object deserialized
                    // elsewhere or one passed in by the caller.
                    RibbonControl existingRibbonControl = AllowedControls.FirstOrDefault(r => (r.ID == control.ID));

                    if (existingRibbonControl != null)
                    {
                        AllowedControls.Remove(existingRibbonControl);
                    }
                    control.IsAllowed = false;
                }              
            }          

            saveConfiguration();
        }

        /// <summary>
        /// Handles a group checkbox becoming checked. It allows all of the group's controls and
        /// then recomputes the parent tab from all sibling groups.
        /// </summary>
        private void RibbonTabGroupNode_Checked(object sender, RoutedEventArgs e)
        {
            FrameworkElement chk = sender as FrameworkElement;
            if (chk == null)
                return;
            RibbonGroup group = chk.DataContext as RibbonGroup;
            if (group == null || group.Controls == null)
                return;

            group.IsAllowed = true;

            foreach (RibbonControl control in group.Controls)
            {
                if (!AllowedControls.Contains<RibbonControl>(control, new RibbonControlComparer()))
                {
                    AllowedControls.Add(control);
                }
                control.IsAllowed = true;
            }

            // The tab is true only when every group in it is exactly true; any false or null group
            // makes the tab null. For sibling groups true and null, the tab becomes null.
            bool isAllAllowed = true;

            group.IsAllowed = true;
            // Relies on group.Parent having been set on load or by addCustomRibbonGroup.
            foreach (RibbonGroup g in group.Parent.Groups)
            {
                isAllAllowed = isAllAllowed && (g.IsAllowed==true);
            }

            if (isAllAllowed)
            {
                group.Parent.IsAllowed = true;
            }
            else
            {
                group.Parent.IsAllowed = null;
            }                    

            saveConfiguration();
        }

        /// <summary>
        /// Mirror of RibbonTabGroupNode_Checked. It disallows every control in the group, removes
        /// each one's ID from AllowedControls, then sets the tab to false when all sibling groups
        /// are false and to null otherwise.
        /// </summary>
        private void RibbonTabGroupNode_UnChecked(object sender, RoutedEventArgs e)
        {
            FrameworkElement chk = sender as FrameworkElement;
            if (chk == null)
                return;
            RibbonGroup group = chk.DataContext as RibbonGroup;
            if (group == null || group.Controls == null)
                return;

            group.IsAllowed = false;            

            foreach (RibbonControl control in group.Controls)
            {
                RibbonControl existingRibbonControl = AllowedControls.FirstOrDefault(r => (r.ID == control.ID));

                if (existingRibbonControl != null)
                {
                    AllowedControls.Remove(existingRibbonControl);
                }

                control.IsAllowed = false;
            }

            bool isAllAllowed = true;
            foreach (RibbonGroup g in group.Parent.Groups)
            {
                // A null, partly allowed group fails the == false test, so any partial sibling
                // keeps the tab null.
                isAllAllowed &= (g.IsAllowed == false);
            }

            if (isAllAllowed)
            {
                group.Parent.IsAllowed = false;
            }
            else
            {
                group.Parent.IsAllowed = null;
            }
            
            saveConfiguration();
        }
                
        /// <summary>
        /// Handles one control being checked. It adds the control by ID if needed and saves, then
        /// updates the group and tab checkboxes.
        /// </summary>
        private void RibbonControlNode_Checked(object sender, RoutedEventArgs e)
        {
            FrameworkElement chk = sender as FrameworkElement;
            if (chk == null)
                return;
            RibbonControl control = chk.DataContext as RibbonControl;
            if (control == null)
                return;           

            control.IsAllowed = true;
            if (!AllowedControls.Contains<RibbonControl>(control, new RibbonControlComparer()))
			{
				AllowedControls.Add(control);
			}
            // The save happens before the group and tab values below are recalculated.
            saveConfiguration();

            bool isAllAllowed = true;
            foreach (RibbonControl rc in control.Parent.Controls)
            {
                // IsAllowed on controls is a plain bool here, so the fold is ordinary logic.
                // Excluded controls still in the group's list are included in this check.
                isAllAllowed = isAllAllowed && rc.IsAllowed;
            }

            // With every sibling allowed the group becomes true, but the tab is left as it was.
            // Otherwise both the group and the tab become null. For example, with two of three
            // controls allowed after this check, both show the indeterminate state.
            if (isAllAllowed)
            {
                control.Parent.IsAllowed = true;
            }
            else
            {
                control.Parent.IsAllowed = null;
                control.Parent.Parent.IsAllowed = null;
            }
        }

        /// <summary>
        /// Mirror of RibbonControlNode_Checked. It disallows the control, removes its first ID
        /// match from AllowedControls, saves, then makes the group false when no sibling is
        /// allowed, and otherwise makes both the group and the tab null.
        /// </summary>
        private void RibbonControlNode_UnChecked(object sender, RoutedEventArgs e)
        {
            FrameworkElement chk = sender as FrameworkElement;
            if (chk == null)
                return;
            RibbonControl control = chk.DataContext as RibbonControl;
            if (control == null)
                return;

            control.IsAllowed = false;

            RibbonControl existingRibbonControl = AllowedControls.FirstOrDefault(r => (r.ID == control.ID));

            if (existingRibbonControl != null)
            {
                AllowedControls.Remove(existingRibbonControl);
            }

            saveConfiguration();

            bool isAllAllowed = true;
            foreach (RibbonControl rc in control.Parent.Controls)
            {
                isAllAllowed = isAllAllowed && !rc.IsAllowed;
            }

            if (isAllAllowed)
            {
                control.Parent.IsAllowed = false;
            }
            else
            {
                control.Parent.IsAllowed = null;
                control.Parent.Parent.IsAllowed = null;
            }
        }

        /// <summary>
        /// Chooses what Add creates from the selected node. Nothing selected or the root gives a
        /// tab, a tab node gives a group inside it, and a group node gives a control inside it. A
        /// control node does nothing, and Add is disabled for controls by the selection handler.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;
            if (selectedNode == null || selectedNode == this.rootRibbonConfigurationNode)
            {
                addCustomRibbonTab();
                return;
            }
            
            RibbonTab ribbonTab=selectedNode.Header as RibbonTab;
            if (ribbonTab != null)
            {
                addCustomRibbonGroup();
                return;
            }

            RibbonGroup ribbonGroup = selectedNode.Header as RibbonGroup;
            if (ribbonGroup != null)
            {
                addCustomRibbonControl();
                return;
            }
         
            return;
        }

        /// <summary>
        /// Creates a custom control with a new GUID id and opens the control dialog on it. The
        /// control joins the group, the tree and the saved data only when the dialog's OK is
        /// raised; Cancel discards it. The icon path is
        /// "/_layouts/15/ESRI.ArcGIS.Mapping.SharePoint/images/Icon_Tools.png" when the version is
        /// "2013" and the same path without "15/" otherwise.
        /// </summary>
        private void addCustomRibbonControl()
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;
            
            if (selectedNode == null)
                return;

            RibbonGroup ribbonGroup = selectedNode.Header as RibbonGroup;
            
            if (ribbonGroup == null)
                return;          

            String Id = System.Guid.NewGuid().ToString();
            RibbonControl newControl = new RibbonControl(Id)
            {
                IsCustomControl = true,
                Title = "",
                Parent = ribbonGroup,
                DisplayIcon=String.Format("/_layouts/{0}ESRI.ArcGIS.Mapping.SharePoint/images/Icon_Tools.png",(Sharepointserverversion=="2013"?"15/":"")),
                Description=""
            };

            

            // The dialog receives the URLs and data manager it needs to configure the command,
            // plus the new, not yet attached control.
            RibbonControlConfig rControlConfig = new RibbonControlConfig();
            rControlConfig.WebAppUrl = this.WebAppUrl;
            rControlConfig.RootSiteUrl = this.RootSiteUrl;
            rControlConfig.SiteUrl = this.SiteUrl;
            rControlConfig.RibbonControl = newControl;
            rControlConfig.ExtensionsDataManager = this.ExtensionsDataManager;

            // The handler captures selectedNode and ribbonGroup from when the dialog opened. The
            // new node therefore goes under that group even if the tree selection changes while
            // the dialog is open.
            rControlConfig.OkClicked += new EventHandler(
                (o, ex) =>
                {
                    // A group loaded with a null Controls list gets one created on first add.
                    if (ribbonGroup.Controls == null)
                        ribbonGroup.Controls = new List<RibbonControl>();

                    ribbonGroup.Controls.Add(newControl);

                    TreeViewItem newControlNode = createTreeViewNodeForControl(newControl);

                    // The node is appended at the end, matching the Add call above, so tree and
                    // model order stay aligned.
                    selectedNode.Items.Add(newControlNode);
                    selectedNode.IsExpanded = true;

                    saveConfiguration();

                    MapApplication.Current.HideWindow(rControlConfig);
                }
                );

            rControlConfig.CancelClicked += new EventHandler(
                (o, ex) =>
                {
                    MapApplication.Current.HideWindow(rControlConfig);
                }
                );


            MapApplication.Current.ShowWindow(Strings.AddNewControl, rControlConfig, true,null,null);
        }

        /// <summary>
        /// Creates a custom group with a GUID Id, command "{Id}.Command" and a fixed template,
        /// under the selected tab. It is committed to the tab, the tree and the page only on OK.
        /// </summary>
        private void addCustomRibbonGroup()
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;
            if (selectedNode == null)
                return;

            RibbonTab ribbonTab = selectedNode.Header as RibbonTab;
            if (ribbonTab == null)
                return;

            String Id = System.Guid.NewGuid().ToString();
            RibbonGroup newGroup = new RibbonGroup()
            {
                Id = Id,
                Command = String.Format("{0}.Command", Id),
                Title = "",
                Description = "",
                Parent = ribbonTab,
                IsCustomGroup = true,
                Controls = new List<RibbonControl>(),
                Template = "Ribbon.Templates.ArcGISMapWebPartTemplate",
                Image32by32Popup = String.Format("/_layouts/{0}ESRI.ArcGIS.Mapping.SharePoint/images/Icon_Tools.png", (Sharepointserverversion == "2013" ? "15/" : ""))
            };

            RibbonGroupConfig groupConfig = new RibbonGroupConfig();
            groupConfig.RibbonGroup = newGroup;

            groupConfig.OkClicked += new EventHandler(
                (o, ex) =>
                {
                    if (ribbonTab.Groups == null)
                        ribbonTab.Groups = new List<RibbonGroup>();

                    ribbonTab.Groups.Add(newGroup);

                    // Each new group also gets two scaling entries keyed by its Id: "Large" in
                    // MaxSizeInfos and "Popup" in SizeInfos. The lists are created if the tab had
                    // none.
                    if (ribbonTab.MaxSizeInfos == null)
                        ribbonTab.MaxSizeInfos = new List<GroupScalingInfo>();


                    GroupScalingInfo groupScalingInfo = new GroupScalingInfo()
                    {
                        GroupId=Id,
                        Size="Large"
                    };

                    ribbonTab.MaxSizeInfos.Add(groupScalingInfo);

                    if (ribbonTab.SizeInfos == null)
                        ribbonTab.SizeInfos = new List<GroupScalingInfo>();

                    ribbonTab.SizeInfos.Add(new GroupScalingInfo()
                    {
                        GroupId = Id,
                        Size = "Popup"
                    });

                    TreeViewItem newGroupNode = createTreeViewNodeForRibbonGroup(newGroup);
                    selectedNode.Items.Add(newGroupNode);
                    selectedNode.IsExpanded = true;

                    saveConfiguration();

                    MapApplication.Current.HideWindow(groupConfig);
                }
                );

            groupConfig.CancelClicked += new EventHandler(
                (o, ex) =>
                {
                    MapApplication.Current.HideWindow(groupConfig);
                }
                );

            MapApplication.Current.ShowWindow(Strings.AddNewGroup, groupConfig, true, null, null);
        }

        /// <summary>
        /// Builds an empty custom tab whose Id is a new GUID, which the load-time IsGUID check will
        /// recognise as custom, and whose command is "{Id}.Command". The tab is added only if the
        /// dialog's OK fires.
        /// </summary>
        private void addCustomRibbonTab()
        {
            String Id = System.Guid.NewGuid().ToString();
            RibbonTab newTab = new RibbonTab()
            {
                Id = Id,
                Command = String.Format("{0}.Command", Id),
                Title = "",
                Description = "",
                IsCustomTab=true,
                Groups = new List<RibbonGroup>()
            };

            showRibbonConfigDialog(newTab);

        }

        /// <summary>
        /// Opens the tab dialog on a new tab. On OK it appends the tab to the configuration and to
        /// the root node, in the same last position in both, then saves.
        /// </summary>
        private void showRibbonConfigDialog(RibbonTab newTab)
        {
            RibbonTabConfig tabConfig = new RibbonTabConfig();            
            tabConfig.RibbonTab = newTab;

            tabConfig.OkClicked += new EventHandler(
                (o, ex) =>
                {
                    // Creates the Tabs list when the configuration had none.
                    if (this.ribbonConfiguration.Tabs == null)
                        this.ribbonConfiguration.Tabs = new List<RibbonTab>();

                    this.ribbonConfiguration.Tabs.Add(newTab);

                    TreeViewItem newTabNode = createTreeViewNodeForRibbonTab(newTab);

                    rootRibbonConfigurationNode.Items.Add(newTabNode);

                    saveConfiguration();

                    MapApplication.Current.HideWindow(tabConfig);                    
                }
                );

            tabConfig.CancelClicked += new EventHandler(
                (o, ex) =>
                {
                    MapApplication.Current.HideWindow(tabConfig);
                }
                );


            MapApplication.Current.ShowWindow(Strings.AddNewTab, tabConfig, true,null,null);
        }
               

        /// <summary>
        /// Deletes the selected tab, group or control after confirmation. Only custom items may be
        /// deleted; built-in ones get a message and nothing changes. On OK the item is removed from
        /// its parent model list and from the tree, a neighbouring node is selected, the page
        /// fields are saved, and extension data for every control under the item is deleted.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;
            if (selectedNode == null)
                return;
            RibbonTab ribbonTab = selectedNode.Header as RibbonTab;
            if (ribbonTab != null)
            {
                if (!ribbonTab.IsCustomTab)
                {
                    MessageBoxDialog.Show(Strings.MsgSystemTabCannotBeDeleted, Strings.MsgInvalidDeleteOperation, MessageBoxButton.OK, null, true);
                    return;
                }
                string message = Strings.MsgAreYouSureDeleteTab;
                string caption = Strings.MsgConfirmDelete;
                MessageBoxButton button = MessageBoxButton.OKCancel;
                

                // Runs only when the message box closes. Everything it uses, including
                // selectedNode, is captured from the moment Delete was clicked.
                MessageBoxClosedEventHandler evt = delegate(object obj, MessageBoxClosedArgs args1)
                {
                    if (args1.Result == MessageBoxResult.OK)
                    {
                        this.ribbonConfiguration.Tabs.Remove(ribbonTab);

                        TreeViewItem parentNode = selectedNode.Parent as TreeViewItem;

                        if (parentNode != null)
                        {
                            // The index is read before removal so the selection can move to
                            // whatever now occupies that slot.
                            int itemIndex = parentNode.Items.IndexOf(selectedNode);

                            parentNode.Items.Remove(selectedNode);

                            if (parentNode.Items.Count == 0)
                            {
                                // With no siblings left, the parent itself becomes selected.
                                parentNode.IsSelected = true;
                            }
                            else
                            {
                                // Clamps the index when the last child was removed. Deleting index
                                // 2 of three siblings leaves two, so index 1 is selected; deleting
                                // index 0 selects the new index 0.
                                if (itemIndex >= parentNode.Items.Count)
                                    itemIndex = parentNode.Items.Count - 1;

                                if (itemIndex >= 0 && itemIndex < parentNode.Items.Count)
                                {
                                    (parentNode.Items[itemIndex] as TreeViewItem).IsSelected = true;
                                }
                            }
                        }

                        saveConfiguration();

                        // Extension data is deleted after saving and only for controls; the tab's
                        // own command key is not touched.
                        deleteConfigurationDataForExtensions(ribbonTab);
                    }

                };

                MessageBoxDialog.Show(message, caption, button, evt, true);

                return;
            }

            RibbonGroup ribbonGroup = selectedNode.Header as RibbonGroup;
            if (ribbonGroup != null)
            {
                if (!ribbonGroup.IsCustomGroup)
                {
                    MessageBoxDialog.Show(Strings.MsgGroupsInSystemTabCannotBeDeleted, Strings.MsgInvalidDeleteOperation, MessageBoxButton.OK, null, true);
                    return;
                }
                string message = Strings.MsgAreYouSureDeleteGroup;
                string caption = Strings.MsgConfirmDelete;
                MessageBoxButton button = MessageBoxButton.OKCancel;

                MessageBoxClosedEventHandler evt = delegate(object obj, MessageBoxClosedArgs args1)
                {
                    if (args1.Result == MessageBoxResult.OK)
                    {

                        // The parent tab is found from the tree node's parent, not from
                        // group.Parent. This reuses the outer ribbonTab variable, which is null at
                        // this point because the selected header was not a tab.
                        ribbonTab = (selectedNode.Parent as TreeViewItem).Header as RibbonTab;
                        if (ribbonTab != null)
                        {
                            ribbonTab.Groups.Remove(ribbonGroup);

                            TreeViewItem parentNode = selectedNode.Parent as TreeViewItem;

                            if (parentNode != null)
                            {
                                int itemIndex = parentNode.Items.IndexOf(selectedNode);

                                parentNode.Items.Remove(selectedNode);

                                if (parentNode.Items.Count == 0)
                                {
                                    parentNode.IsSelected = true;
                                }
                                else
                                {
                                    if (itemIndex >= parentNode.Items.Count)
                                        itemIndex = parentNode.Items.Count - 1;

                                    if (itemIndex >= 0 && itemIndex < parentNode.Items.Count)
                                    {
                                        (parentNode.Items[itemIndex] as TreeViewItem).IsSelected = true;
                                    }
                                }
                            }

                            saveConfiguration();
                        }

                        // Runs even when the parent node's header is not a tab and nothing was
                        // removed above.
                        deleteConfigurationDataForExtensions(ribbonGroup);

                    }

                };

                MessageBoxDialog.Show(message, caption, button, evt, true);
                
                return;
            }

            RibbonControl ribbonControl = selectedNode.Header as RibbonControl;
            if (ribbonControl != null)
            {
                if (!ribbonControl.IsCustomControl)
                {
                    MessageBoxDialog.Show(Strings.MsgButtonSystemTabCannotBeDeleted, Strings.MsgInvalidDeleteOperation, MessageBoxButton.OK, null, true);
                    return;
                }
                string message = Strings.MsgAreYouSureDeleteButton;
                string caption = Strings.MsgConfirmDelete;
                MessageBoxButton button = MessageBoxButton.OKCancel;

                MessageBoxClosedEventHandler evt = delegate(object obj, MessageBoxClosedArgs args1)
                {
                    if (args1.Result == MessageBoxResult.OK)
                    {
                        // Same approach for a control: its group is taken from the parent tree
                        // node's Header.
                        ribbonGroup = (selectedNode.Parent as TreeViewItem).Header as RibbonGroup;
                        if (ribbonGroup != null)
                        {
                            // Removal from the group's list is by reference. The control's entry
                            // in AllowedControls is not touched here.
                            ribbonGroup.Controls.Remove(ribbonControl);

                            TreeViewItem parentNode = selectedNode.Parent as TreeViewItem;

                            if (parentNode != null)
                            {
                                int itemIndex = parentNode.Items.IndexOf(selectedNode);

                                parentNode.Items.Remove(selectedNode);

                                if (parentNode.Items.Count == 0)
                                {
                                    parentNode.IsSelected = true;
                                }
                                else
                                {
                                    if (itemIndex >= parentNode.Items.Count)
                                        itemIndex = parentNode.Items.Count - 1;

                                    if (itemIndex >= 0 && itemIndex < parentNode.Items.Count)
                                    {
                                        (parentNode.Items[itemIndex] as TreeViewItem).IsSelected = true;
                                    }
                                }
                            }

                            saveConfiguration();
                        }

                        deleteConfigurationDataForExtensions(ribbonControl);

                    }

                };

                MessageBoxDialog.Show(message, caption, button, evt, true);                
            }          

        }

        /// <summary>
        /// Walks a deleted tab's groups and passes each one to the group overload. A null tab or
        /// null Groups does nothing.
        /// </summary>
        private void deleteConfigurationDataForExtensions(RibbonTab ribbonTab)
        {
            if (ribbonTab == null || ribbonTab.Groups == null)
                return;
            foreach (RibbonGroup group in ribbonTab.Groups)
            {
                deleteConfigurationDataForExtensions(group);
            }
        }

        /// <summary>
        /// Walks a group's controls and passes each one to the control overload. A null group or
        /// null Controls does nothing.
        /// </summary>
        private void deleteConfigurationDataForExtensions(RibbonGroup ribbonGroup)
        {
            if (ribbonGroup == null || ribbonGroup.Controls == null)
                return;
            foreach (RibbonControl control in ribbonGroup.Controls)
            {
                deleteConfigurationDataForExtensions(control);
            }
        }

        /// <summary>
        /// Deletes the extension data kept under the control's ID plus ".Command"; an ID "abc"
        /// gives the key "abc.Command". Nothing happens without an ExtensionsDataManager.
        /// </summary>
        private void deleteConfigurationDataForExtensions(RibbonControl ribbonControl)
        {
            if (ribbonControl == null)
                return;

            if (this.ExtensionsDataManager != null)
            {
                this.ExtensionsDataManager.DeleteExtensionData(String.Format("{0}.Command", ribbonControl.ID));
            }
        }

        /// <summary>
        /// Enables the toolbar buttons for the newly selected node. Add is on for the root, tabs
        /// and groups and off for controls. Edit and Delete are on only for custom items. The move
        /// buttons follow the node's position, except that built-in controls can never move. The
        /// root allows only Add.
        /// </summary>
        private void RibbonConfigurationTree_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;

            if (selectedNode == null)
                return;

            RibbonTab ribbonTab = selectedNode.Header as RibbonTab;

            if (ribbonTab != null)
            {
                this.btnAdd.IsEnabled =  true;
                // Built-in tabs and groups still get position-based move buttons, so they can be
                // reordered even though they cannot be edited or deleted.
                this.btnEdit.IsEnabled =  this.btnDelete.IsEnabled = ribbonTab.IsCustomTab;

                enableDisableReorderButtonBasedOnSelectedItem(selectedNode);
                
                return;
            }
            RibbonGroup ribbonGroup = selectedNode.Header as RibbonGroup;
            if (ribbonGroup != null)
            {
                this.btnAdd.IsEnabled = true;
                this.btnEdit.IsEnabled = this.btnDelete.IsEnabled = ribbonGroup.IsCustomGroup;

                enableDisableReorderButtonBasedOnSelectedItem(selectedNode);
               
                return;
            }
            RibbonControl ribbonControl = selectedNode.Header as RibbonControl;
            if (ribbonControl != null)
            {
                this.btnAdd.IsEnabled = false;
                this.btnEdit.IsEnabled = this.btnDelete.IsEnabled =  ribbonControl.IsCustomControl;
                if (!ribbonControl.IsCustomControl)
                {
                    this.btnMoveDown.IsEnabled = this.btnMoveUp.IsEnabled = false;
                }                
                else
                {
                    enableDisableReorderButtonBasedOnSelectedItem(selectedNode);
                }                
                
                return;
            }
            if (selectedNode == this.rootRibbonConfigurationNode)
            {
                this.btnAdd.IsEnabled = true;
                this.btnDelete.IsEnabled = this.btnEdit.IsEnabled = this.btnMoveUp.IsEnabled = this.btnMoveDown.IsEnabled = false;
            }
        }

        /// <summary>
        /// Position among the parent's children decides the move buttons. With three siblings,
        /// index 0 enables only Down, index 1 enables both, and index 2 enables only Up. The cast
        /// assumes the parent is a TreeViewItem, which holds for tab nodes because their parent is
        /// the root node.
        /// </summary>
        private void enableDisableReorderButtonBasedOnSelectedItem(TreeViewItem selectedNode)
        {
            int nodeIndex = (selectedNode.Parent as TreeViewItem).Items.IndexOf(selectedNode);
            int nodeChildCount = (selectedNode.Parent as TreeViewItem).Items.Count;

            this.btnMoveUp.IsEnabled = (nodeIndex > 0);
            this.btnMoveDown.IsEnabled = (nodeIndex > -1 && nodeIndex < nodeChildCount - 1);
            
          
        }

        /// <summary>
        /// Opens the matching dialog on the selected custom tab, group or control itself, not a
        /// copy. On OK it closes the window, refreshes the node's header and saves. Cancel only
        /// closes the window. Built-in items and the root fall through with no effect.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;

            if (selectedNode == null)
                return;

            RibbonTab ribbonTab = selectedNode.Header as RibbonTab;

            if (ribbonTab != null && ribbonTab.IsCustomTab)
            {
                RibbonTabConfig tabConfig = new RibbonTabConfig();
                tabConfig.RibbonTab = ribbonTab;

                tabConfig.OkClicked += new EventHandler(
                    (o, args) =>
                    {
                        MapApplication.Current.HideWindow(tabConfig);

                        // Setting the template to null and back makes the header re-render, so
                        // edited values such as the title appear in the tree.
                        selectedNode.HeaderTemplate = null;
                        selectedNode.HeaderTemplate = this.RibbonTabNodeDataTemplate;

                        saveConfiguration();
                    }
                   );

                tabConfig.CancelClicked += new EventHandler(
                    (o, args) =>
                    {
                        MapApplication.Current.HideWindow(tabConfig);
                    }
                   );

                MapApplication.Current.ShowWindow(Strings.EditTab, tabConfig, true, null, null);

                return;
            }

            RibbonGroup ribbonGroup = selectedNode.Header as RibbonGroup;

            if (ribbonGroup != null && ribbonGroup.IsCustomGroup)
            {
                RibbonGroupConfig groupConfig = new RibbonGroupConfig();
                groupConfig.RibbonGroup = ribbonGroup;

                groupConfig.OkClicked += new EventHandler(
                    (o, args) =>
                    {
                        MapApplication.Current.HideWindow(groupConfig);

                        selectedNode.HeaderTemplate = null;
                        selectedNode.HeaderTemplate = this.RibbonTabGroupNodeDataTemplate;

                        saveConfiguration();
                    }
                   );

                groupConfig.CancelClicked += new EventHandler(
                    (o, args) =>
                    {
                        MapApplication.Current.HideWindow(groupConfig);
                    }
                   );

                MapApplication.Current.ShowWindow(Strings.EditGroup, groupConfig, true, null, null);

                return;
            }

            RibbonControl ribbonControl = selectedNode.Header as RibbonControl;

            if (ribbonControl != null && ribbonControl.IsCustomControl)
            {
                RibbonControlConfig rControlConfig = new RibbonControlConfig();
                rControlConfig.WebAppUrl = this.WebAppUrl;
                rControlConfig.RootSiteUrl = this.RootSiteUrl;
                rControlConfig.SiteUrl = this.SiteUrl;
                rControlConfig.RibbonControl = ribbonControl;
                rControlConfig.ExtensionsDataManager = this.ExtensionsDataManager;

                rControlConfig.OkClicked += new EventHandler(
                    (o, args) =>
                    {
                        MapApplication.Current.HideWindow(rControlConfig);
                       
                        selectedNode.HeaderTemplate = null;
                        selectedNode.HeaderTemplate = this.RibbonControlNodeDataTemplate;

                        saveConfiguration();
                    }
                   );

                rControlConfig.CancelClicked += new EventHandler(
                    (o, args) =>
                    {
                        MapApplication.Current.HideWindow(rControlConfig);
                    }
                   );

                MapApplication.Current.ShowWindow(Strings.EditControl, rControlConfig, true, null, null);
                return;
            }

        }

        /// <summary>
        /// Moves the selected node up one place among its siblings and then applies the same move
        /// to the model list that matches the parent: groups of a tab, controls of a group, or tabs
        /// of the configuration when the parent is the root.
        /// </summary>
        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;

            if (selectedNode == null)
                return;

            TreeViewItem parentNode = selectedNode.Parent as TreeViewItem;

            if (parentNode == null)
                return;

            int itemIndex = parentNode.Items.IndexOf(selectedNode);

            // Index 0, the first child, or -1, not found, cannot move up.
            if (itemIndex < 1)
                return;

            parentNode.Items.RemoveAt(itemIndex);

            parentNode.Items.Insert(itemIndex - 1, selectedNode);

            // Reselects the node, because removing and reinserting it can drop the selection.
            selectedNode.IsSelected = true;
            // After the swap, the node at itemIndex is the one that was just above the moved node.
            // The model move is anchored on that neighbour rather than on raw indexes, because the
            // tree can omit model items: null-collection groups or tabs and excluded controls.
            object neighbour = (parentNode.Items[itemIndex] as TreeViewItem).Header;

            //reorder the configuration structure

            RibbonTab parentRibbonTab = parentNode.Header as RibbonTab;
            if (parentRibbonTab != null && parentRibbonTab.Groups != null)
            {
                RibbonGroup ribbonGroup = selectedNode.Header as RibbonGroup;

                if (ribbonGroup != null)
                {
                    parentRibbonTab.Groups.Remove(ribbonGroup);
                    // Inserting at the neighbour's index puts the item just before it. With groups
                    // [A,B,C] and C moved up: the neighbour is B, removing C leaves [A,B],
                    // IndexOf(B) is 1, giving [A,C,B].
                    parentRibbonTab.Groups.Insert(parentRibbonTab.Groups.IndexOf(neighbour as RibbonGroup), ribbonGroup);

                    saveConfiguration();
                }

                return;
            }

            RibbonGroup parentRibbonGroup = parentNode.Header as RibbonGroup;
            if (parentRibbonGroup != null && parentRibbonGroup.Controls != null)
            {
                RibbonControl ribbonControl = selectedNode.Header as RibbonControl;

                if (ribbonControl != null)
                {
                    parentRibbonGroup.Controls.Remove(ribbonControl);
                    parentRibbonGroup.Controls.Insert(parentRibbonGroup.Controls.IndexOf(neighbour as RibbonControl), ribbonControl);

                    saveConfiguration();
                }

                return;
            }
            else
            {
                // Reached when the parent is neither a tab nor a group, which means the root node,
                // so the moved item is a tab.
                if (this.ribbonConfiguration.Tabs != null)
                {
                    RibbonTab ribbonTab = selectedNode.Header as RibbonTab;

                    if (ribbonTab != null)
                    {
                        this.ribbonConfiguration.Tabs.Remove(ribbonTab);
                        this.ribbonConfiguration.Tabs.Insert(this.ribbonConfiguration.Tabs.IndexOf(neighbour as RibbonTab), ribbonTab);

                        saveConfiguration();
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of MoveUp_Click: moves the node down one place in the tree and then in the
        /// matching model list.
        /// </summary>
        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            TreeViewItem selectedNode = this.RibbonConfigurationTree.SelectedItem as TreeViewItem;

            if (selectedNode == null)
                return;

            TreeViewItem parentNode = selectedNode.Parent as TreeViewItem;

            if (parentNode == null)
                return;

            int itemIndex = parentNode.Items.IndexOf(selectedNode);

            // The last child, or a node not found, cannot move down.
            if (itemIndex < 0 || itemIndex >= parentNode.Items.Count - 1)
                return;

            parentNode.Items.RemoveAt(itemIndex);

            parentNode.Items.Insert(itemIndex + 1, selectedNode);

            selectedNode.IsSelected = true;
            // After the swap, the node at itemIndex is the one that was just below the moved node.
            object neighbour = (parentNode.Items[itemIndex] as TreeViewItem).Header;

            //reorder the configuration structure

            RibbonTab parentRibbonTab = parentNode.Header as RibbonTab;
            if (parentRibbonTab != null && parentRibbonTab.Groups != null)
            {
                RibbonGroup ribbonGroup = selectedNode.Header as RibbonGroup;

                if (ribbonGroup != null)
                {
                    parentRibbonTab.Groups.Remove(ribbonGroup);
                    // Inserting one past the neighbour puts the item right after it. With [A,B,C]
                    // and A moved down: the neighbour is B, removing A leaves [B,C], IndexOf(B)+1
                    // is 1, giving [B,A,C].
                    parentRibbonTab.Groups.Insert(parentRibbonTab.Groups.IndexOf(neighbour as RibbonGroup) + 1, ribbonGroup);

                    saveConfiguration();
                }

                return;
            }

            RibbonGroup parentRibbonGroup = parentNode.Header as RibbonGroup;
            if (parentRibbonGroup != null && parentRibbonGroup.Controls != null)
            {
                RibbonControl ribbonControl = selectedNode.Header as RibbonControl;

                if (ribbonControl != null)
                {
                    parentRibbonGroup.Controls.Remove(ribbonControl);
                    parentRibbonGroup.Controls.Insert(parentRibbonGroup.Controls.IndexOf(neighbour as RibbonControl) + 1, ribbonControl);

                    saveConfiguration();
                }

                return;
            }
            else
            {
                if (this.ribbonConfiguration.Tabs != null)
                {
                    RibbonTab ribbonTab = selectedNode.Header as RibbonTab;

                    if (ribbonTab != null)
                    {
                        this.ribbonConfiguration.Tabs.Remove(ribbonTab);
                        this.ribbonConfiguration.Tabs.Insert(this.ribbonConfiguration.Tabs.IndexOf(neighbour as RibbonTab) + 1, ribbonTab);

                        saveConfiguration();
                    }
                }
            }
        }

        /// <summary>
        /// Treats two controls as equal when their IDs are equal as strings, so Contains checks on
        /// AllowedControls find an entry even when it is a different object.
        /// </summary>
        private class RibbonControlComparer : IEqualityComparer<RibbonControl>
        {
            public bool Equals(RibbonControl x, RibbonControl y)
            {
                // string.Equals is ordinal and treats two null IDs as equal.
                return string.Equals(x.ID,y.ID);
            }

            public int GetHashCode(RibbonControl obj)
            {
                // For a null ID the hash is the comparer instance's own hash, so within one
                // comparer all null-ID controls share a hash.
                if (obj.ID == null)
                    return base.GetHashCode();
                return obj.ID.GetHashCode();
            }
        }

        /// <summary>
        /// Raises CloseClicked only when something has subscribed; otherwise the click has no
        /// effect.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (CloseClicked != null)
                CloseClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the shared NotificationPanel instance in a window titled with the
        /// ExtensionNotifications string.
        /// </summary>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            MapApplication.Current.ShowWindow(Strings.ExtensionNotifications, NotificationPanel.Instance, false);
        }
    }
}
