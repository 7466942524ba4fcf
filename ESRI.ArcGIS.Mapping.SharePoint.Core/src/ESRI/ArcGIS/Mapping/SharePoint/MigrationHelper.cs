/*
 * Upgrades a stored map web part setup: one method forwards the site's configuration files to a
 * helper, and the other merges a stored ribbon XML string with a newer template ribbon string.
 * MigrateRibbon parses both strings and builds relative XPath expressions, each prefixed with the
 * component id. It then edits only the parsed current document. It copies groups, buttons and
 * scaling rules that exist in the template but not in the current ribbon, takes three attribute
 * values from the template, and deletes or renames controls. Every edit is guarded by a null
 * check, so anything missing on either side is skipped. Any exception returns the untouched input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Linq;
using System.Web;
using ESRI.ArcGIS.Mapping.SharePoint;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint;
using ESRI.ArcGIS.Mapping.Core;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

using System.Xml.Linq;


namespace ESRI.ArcGIS.Mapping.SharePoint
{
    /// <summary>
    /// Stateless helpers. Every value MigrateRibbon needs comes in as a parameter, so calls do not
    /// affect each other.
    /// </summary>
    public static class MigrationHelper
    {
        /// <summary>
        /// Passes all four arguments unchanged to the shared documents list helper and adds no
        /// checks of its own.
        /// </summary>
        public static void MigrateConfigurationLists(SPWeb web, string defaultConfigurationXml, string defaultLayoutXaml, string defaultToolsConfigurationXml)
        {
            ConfigurationFilesSharedDocumentsListHelper.MigrateTo21ConfigrationFiles(web, defaultConfigurationXml, defaultLayoutXaml, defaultToolsConfigurationXml);
        }

        /// <summary>
        /// Returns the current ribbon XML with template content merged in, or the unchanged input
        /// when either string is null or empty or when any step throws. Some edits run only when
        /// isEditMode is true. The rest always run.
        /// </summary>
        public static string MigrateRibbon(string currentRibbonXml, string newRibbonXml, string componentId, bool isEditMode)
        {
            try
            {
                // Nothing can be merged without both documents, so the caller gets its own string
                // back, including null when null was passed.
                if (string.IsNullOrEmpty(currentRibbonXml) || string.IsNullOrEmpty(newRibbonXml))
                    return currentRibbonXml;

                // Each path is evaluated with the XDocument as the context node, so the first step
                // only matches when the root element is a ContextualGroup. The elements must also
                // have no namespace, because the steps carry no prefix. The tab and group Ids get
                // "componentId_" in front, while the ContextualGroup Id never does. For a
                // componentId of "abc" the tab step becomes Tab[@Id='abc_ESRI...MapTab']. For a
                // null or empty componentId the Ids are used bare.
                string MAP_TAB_GROUPS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Groups", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string LAYER_TAB_GROUPS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Groups", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string LAYER_TAB_SCALING_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Scaling", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string MAP_GROUP_CONTROLS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string AGOL_GROUP_CONTROLS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.LoginGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string AGOL_GROUP_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.LoginGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                // MaxSize and Scale paths are relative steps and only work when appended after a
                // tab's Scaling path. These elements refer to their group by GroupId, so the
                // prefix goes into that attribute.
                string AGOL_MAX_SIZE_PATH = string.Format(@"MaxSize[@GroupId='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.LoginGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string AGOL_SCALE_PATH = string.Format(@"Scale[@GroupId='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.LoginGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string CONFIGURE_LAYER_GROUP_CONTROLS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string RIBBON_GROUP_CONTROLS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.RibbonGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string SELECTION_TOOLS_GROUP_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));

                string AUTO_UPDATE_GROUP_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.AutoUpdateGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string FEATURE_RETRIEVAL_GROUP_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.FeatureRetrievalGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                // Control paths are also single relative steps that get joined with '/' onto a
                // group's Controls path. The same button path can therefore be looked up in
                // different groups, as is done for the sign in and map center buttons.
                string EDITING_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.Editing']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string SNAP_TO_MAP_LEVELS_TOGGLE_BUTTON_PATH = string.Format(@"ToggleButton[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.ToggleSnapToMapLevels']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string PRINT_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.MapGroup.Print']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string CONFIGURABLE_CONTROLS_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.RibbonGroup.ConfigurableControls']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string ATTACHMENT_VIEWER_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.AttachmentViewer']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string POLL_FOR_UPDATES_INTERVAL_SPINNER_UNIT_PATH = string.Format(@"Spinner[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.AutoUpdateGroup.PollForUpdatesSpinner']/Unit", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));

                // These Ids are placed into the pop-up fields path as they stand. Only the outer
                // FlyoutAnchor Id gets the component prefix.
                string CONFIGURE_POPUPS_FLYOUT_ANCHOR_ID = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup.ConfigurePopUpFields";
                string CONFIGURE_POPUPS_MENU_ID = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup.ConfigurePopUpFieldsMenu";
                string CONFIGURE_POPUPS_MENU_SECTION_ID = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup.ConfigurePopUpFieldsMenu.MenuSection";
                string CONFIGURE_POPUPS_GALLERY_ID = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup.ConfigurePopUpFieldsMenuGallery";
                string CONFIGURE_POPUPS_GALLERY_BUTTON_ID = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup.ConfigurePopUpFields";

                // The result has six nested steps. Taking componentId "abc" as an example, only
                // the first step reads FlyoutAnchor[@Id='abc_ESRI...ConfigurePopUpFields']. The
                // Menu, MenuSection, Gallery and GalleryButton Ids stay unprefixed. The
                // GalleryButton Id is the same string as the FlyoutAnchor Id.
                string CONFIGURE_POPUP_FIELDS_BUTTON_PATH = string.Format(@"FlyoutAnchor[@Id='{0}{1}']/Menu[@Id='{2}']/MenuSection[@Id='{3}']/Gallery[@Id='{4}']/GalleryButton[@Id='{5}']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"), CONFIGURE_POPUPS_FLYOUT_ANCHOR_ID, CONFIGURE_POPUPS_MENU_ID, CONFIGURE_POPUPS_MENU_SECTION_ID, CONFIGURE_POPUPS_GALLERY_ID, CONFIGURE_POPUPS_GALLERY_BUTTON_ID);

                string FEATURE_RETRIEVAL_MAX_SIZE_PATH = string.Format(@"MaxSize[@GroupId='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.FeatureRetrievalGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string FEATURE_RETRIEVAL_SCALE_PATH = string.Format(@"Scale[@GroupId='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.FeatureRetrievalGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));

                // Names of the three attributes whose values are taken from the template. An
                // attribute is only overwritten when it already exists in both documents.
                string COMMAND_VALUE_ID_ATTRIBUTE_NAME = "CommandValueId";
                string MINIMUM_VALUE_ATTRIBUTE_NAME = "MinimumValue";
                string SEQUENCE_ATTRIBUTE_NAME = "Sequence";

                // Group paths end in /Controls. Buttons are appended there, while new groups go
                // under /Groups and sizing rules under /Scaling.
                string MAP_TAB_SCALING_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Scaling", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string THEME_GROUP_CONTROLS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.ThemeGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string THEME_BORDER_THICKNESS_LABEL_PATH = string.Format(@"Label[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.ThemeGroup.BorderThicknessLabel']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string THEME_BORDER_THICKNESS_UP_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.ThemeGroup.BorderThicknessUp']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string THEME_BORDER_THICKNESS_DOWN_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.ThemeGroup.BorderThicknessDown']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));

                string SELECTION_TOOLS_GROUP_CONTROLS_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string SELECT_BY_DRAW_TOGGLE_BUTTON_PATH = string.Format(@"ToggleButton[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.SelectionToolsGroup.Controls.SelectByDraw']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));

                string ATTRIBUTE_TABLE_GROUP_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.AttributeTableGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string ATTRIBUTE_TABLE_GROUP_SCALE_PATH = string.Format(@"Scale[@GroupId='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.AttributeTableGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string ATTRIBUTE_TABLE_GROUP_MAX_SIZE_PATH = string.Format(@"MaxSize[@GroupId='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapTab.AttributeTableGroup']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string OPEN_ON_CLICK_TOGGLE_BUTTON_PATH = string.Format(@"ToggleButton[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup.ToggleItemOnClickBehavior']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string LAYER_CONFIGURATION_GROUP_PATH = string.Format(@"ContextualGroup[@Id='ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon']/Tab[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab']/Groups/Group[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.LayerTab.ConfigureLayerGroup']/Controls", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
         
                // The sign in and map center button Ids contain MapCenterTab.LoginGroup even
                // though they are searched for under the MapTab groups. They only match when the
                // stored Ids carry exactly that text.
                string SIGNIN_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapCenterTab.LoginGroup.SignIn']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));
                string MAPCENTER_BUTTON_PATH = string.Format(@"Button[@Id='{0}ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.MapCenterTab.LoginGroup.OpenFromAGSOL']", (string.IsNullOrEmpty(componentId) ? "" : componentId + "_"));

                // PreserveWhitespace keeps the whitespace text nodes between elements, so the
                // returned string keeps the stored layout, apart from the copied elements. A
                // malformed string throws here and ends in the catch, which returns the input.
                XDocument currentConfigurationXDocument = XDocument.Parse(currentRibbonXml, LoadOptions.PreserveWhitespace);
                XDocument newConfigurationXDocument = XDocument.Parse(newRibbonXml, LoadOptions.PreserveWhitespace);

                if (currentConfigurationXDocument != null)
                {
                    //Add "Open from ArcGIS Online" button if it doesn't exist
                    XElement xElement = currentConfigurationXDocument.XPathSelectElement(AGOL_GROUP_PATH);
                    // The group is only copied when the current ribbon lacks it entirely. An
                    // existing login group is kept as it is, and only its two buttons are replaced
                    // further down.
                    if (xElement == null)
                    {
                        // Template lookups go through GetXElementByXPath, which yields null for a
                        // missing match. Each copy step therefore falls through silently when the
                        // template lacks the element.
                        XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, AGOL_GROUP_PATH);
                        if (tempXElement != null)
                        {
                            XElement currentXElement = GetXElementByXPath(currentConfigurationXDocument, MAP_TAB_GROUPS_PATH);
                            if (currentXElement != null)
                            {
                                // The template element still has a parent, so Add inserts a copy
                                // and the template document is left unchanged. The group is
                                // appended after the existing groups on the map tab.
                                currentXElement.Add(tempXElement);
                            }
                        }
                    }

                    // add max size for the AGOL group if it doesn't exist
                    string xPath = MAP_TAB_SCALING_PATH + '/' + AGOL_MAX_SIZE_PATH;
                    // The login group needs a MaxSize and a Scale rule under the map tab's Scaling
                    // element. Each is checked and copied on its own, so a ribbon that already has
                    // one of them only gains the other.
                    xElement = currentConfigurationXDocument.XPathSelectElement(xPath);
                    if (xElement == null)
                    {
                        XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, xPath);
                        if (tempXElement != null)
                        {
                            XElement currentXElement = GetXElementByXPath(currentConfigurationXDocument, MAP_TAB_SCALING_PATH);
                            if (currentXElement != null)
                            {
                                currentXElement.Add(tempXElement);
                            }
                        }
                    }   // Scale

                    // Same check-then-copy for the Scale rule. Only the first Scale with this
                    // GroupId in the template is copied.
                    xPath = MAP_TAB_SCALING_PATH + '/' + AGOL_SCALE_PATH;
                    xElement = currentConfigurationXDocument.XPathSelectElement(xPath);
                    if (xElement == null)
                    {
                        XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, xPath);
                        if (tempXElement != null)
                        {
                            XElement currentXElement = GetXElementByXPath(currentConfigurationXDocument, MAP_TAB_SCALING_PATH);
                            if (currentXElement != null)
                            {
                                currentXElement.Add(tempXElement);
                            }
                        }
                    }

                    // move the map center and sign in buttons into the AGOL group
                    xElement = currentConfigurationXDocument.XPathSelectElement(AGOL_GROUP_CONTROLS_PATH);
                    // This runs after the group copy above, so a login group that was just added
                    // from the template is found here too. Without any login group the buttons are
                    // left where they are.
                    if (xElement != null)
                    {


                        // The map center button is deleted both from the map group and from the
                        // login group before the template copy is added. This keeps exactly one
                        // instance, placed last in the login group.
                        XElement tempXElement = GetXElementByXPath(currentConfigurationXDocument, MAP_GROUP_CONTROLS_PATH + '/' + MAPCENTER_BUTTON_PATH);
                        if (tempXElement != null)
                        {
                            tempXElement.Remove();
                        }

                        tempXElement = GetXElementByXPath(currentConfigurationXDocument, AGOL_GROUP_CONTROLS_PATH + '/' + MAPCENTER_BUTTON_PATH);
                        if (tempXElement != null)
                        {
                            tempXElement.Remove();
                        }
                        // If the template has no map center button in its login group, nothing is
                        // added back. The button is then absent from both groups after the two
                        // removals above.
                        tempXElement = GetXElementByXPath(newConfigurationXDocument, AGOL_GROUP_CONTROLS_PATH + '/' + MAPCENTER_BUTTON_PATH);
                        if (tempXElement != null)
                        {
                            xElement.Add(tempXElement);
                        }

                        // Same delete-twice-then-copy sequence as for the map center button. The
                        // sign in button ends up after the map center button, because both are
                        // appended in this order.
                        tempXElement = GetXElementByXPath(currentConfigurationXDocument, MAP_GROUP_CONTROLS_PATH + '/' + SIGNIN_BUTTON_PATH);
                        if (tempXElement != null)
                        {
                            tempXElement.Remove();
                        }

                        tempXElement = GetXElementByXPath(currentConfigurationXDocument, AGOL_GROUP_CONTROLS_PATH + '/' + SIGNIN_BUTTON_PATH);
                        if (tempXElement != null)
                        {
                            tempXElement.Remove();
                        }
                        tempXElement = GetXElementByXPath(newConfigurationXDocument, AGOL_GROUP_CONTROLS_PATH + '/' + SIGNIN_BUTTON_PATH);
                        if (tempXElement != null)
                        {
                            xElement.Add(tempXElement);
                        }




                    }


                                // add in editing buttons if missing from map tab
                    if (isEditMode)
                    {
                        // Map tab - Add editing and print buttons to map ribbon if they don't exist
                        xElement = currentConfigurationXDocument.XPathSelectElement(MAP_GROUP_CONTROLS_PATH);
                        // The edit mode changes need the map group's Controls element. Without it,
                        // the editing and print steps are skipped, while the ribbon group and
                        // layer tab steps below still run.
                        if (xElement != null)
                        {
                            // The editing button is only added when missing, so an existing one
                            // keeps its position and attributes.
                            XElement tempXElement = GetXElementByXPath(currentConfigurationXDocument, MAP_GROUP_CONTROLS_PATH + '/' + EDITING_BUTTON_PATH);
                            if (tempXElement == null)
                            {
                                tempXElement = GetXElementByXPath(newConfigurationXDocument, MAP_GROUP_CONTROLS_PATH + '/' + EDITING_BUTTON_PATH);
                                if (tempXElement != null)
                                {
                                    xElement.Add(tempXElement);
                                }
                            }

                            // move print to the end of the map group
                            tempXElement = GetXElementByXPath(currentConfigurationXDocument, MAP_GROUP_CONTROLS_PATH + '/' + PRINT_BUTTON_PATH);
                            // Print is always removed and then appended again from the template,
                            // so it sits after the editing button. If the template has no print
                            // button under the map group, print is removed and not replaced.
                            if (tempXElement != null)
                            {
                                tempXElement.Remove();
                            }

                            // The appended print button takes the template's attributes and
                            // replaces any edits made to the stored one.
                            tempXElement = GetXElementByXPath(newConfigurationXDocument, MAP_GROUP_CONTROLS_PATH + '/' + PRINT_BUTTON_PATH);
                            if (tempXElement != null)
                            {
                                xElement.Add(tempXElement);
                            }


                        }

                        // Ribbon Group - Add configurable button to the group if it doesn't exist
                        xElement = currentConfigurationXDocument.XPathSelectElement(RIBBON_GROUP_CONTROLS_PATH);
                        // The configurable controls button is appended only when the ribbon group
                        // exists and lacks the button. A ribbon without that group is left as it
                        // is.
                        if (xElement != null)
                        {
                            XElement tempXElement = GetXElementByXPath(currentConfigurationXDocument, RIBBON_GROUP_CONTROLS_PATH + '/' + CONFIGURABLE_CONTROLS_BUTTON_PATH);
                            if (tempXElement == null)
                            {
                                tempXElement = GetXElementByXPath(newConfigurationXDocument, RIBBON_GROUP_CONTROLS_PATH + '/' + CONFIGURABLE_CONTROLS_BUTTON_PATH);
                                if (tempXElement != null)
                                {
                                    xElement.Add(tempXElement);
                                }
                            }
                        }

                        // Layer tab - add Feature Retrieval group if it doesn't exist
                        xElement = currentConfigurationXDocument.XPathSelectElement(FEATURE_RETRIEVAL_GROUP_PATH);
                        // The feature retrieval group goes under the layer tab's Groups element.
                        // When the current ribbon has no layer tab, the lookup for the target
                        // returns null and nothing is added.
                        if (xElement == null)
                        {
                            XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, FEATURE_RETRIEVAL_GROUP_PATH);
                            if (tempXElement != null)
                            {
                                XElement currentXElement = GetXElementByXPath(currentConfigurationXDocument, LAYER_TAB_GROUPS_PATH);
                                if (currentXElement != null)
                                {
                                    currentXElement.Add(tempXElement);
                                }
                            }
                        }

                        // Layer tab - add max size & scale for feature retrieval group if they don't exist
                        xPath = LAYER_TAB_SCALING_PATH + '/' + FEATURE_RETRIEVAL_MAX_SIZE_PATH;
                        // The group's MaxSize and Scale rules are checked separately from the
                        // group itself. They are copied even when the group was already present.
                        xElement = currentConfigurationXDocument.XPathSelectElement(xPath);
                        if (xElement == null)
                        {
                            XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, xPath);
                            if (tempXElement != null)
                            {
                                XElement currentXElement = GetXElementByXPath(currentConfigurationXDocument, LAYER_TAB_SCALING_PATH);
                                if (currentXElement != null)
                                {
                                    currentXElement.Add(tempXElement);
                                }
                            }
                        }   // and Scale

                        xPath = LAYER_TAB_SCALING_PATH + '/' + FEATURE_RETRIEVAL_SCALE_PATH;
                        xElement = currentConfigurationXDocument.XPathSelectElement(xPath);
                        if (xElement == null)
                        {
                            XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, xPath);
                            if (tempXElement != null)
                            {
                                XElement currentXElement = GetXElementByXPath(currentConfigurationXDocument, LAYER_TAB_SCALING_PATH);
                                if (currentXElement != null)
                                {
                                    currentXElement.Add(tempXElement);
                                }
                            }
                        }
                    }
                    // This step and the two that follow run in every mode. Each overwrites a
                    // single attribute of an existing control with the template's value and adds
                    // nothing.
                    XElement dXElement = currentConfigurationXDocument.XPathSelectElement(CONFIGURE_LAYER_GROUP_CONTROLS_PATH + '/' + CONFIGURE_POPUP_FIELDS_BUTTON_PATH);
                    if (dXElement != null)
                    {
                        XAttribute tempXAttribute = dXElement.Attribute(COMMAND_VALUE_ID_ATTRIBUTE_NAME);
                        // If the current pop-up fields button has no CommandValueId attribute, the
                        // step ends. The attribute is never created, and a template button without
                        // the attribute leaves the stored value in place.
                        if (tempXAttribute != null && tempXAttribute.Value != null)
                        {
                            XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, CONFIGURE_LAYER_GROUP_CONTROLS_PATH + '/' + CONFIGURE_POPUP_FIELDS_BUTTON_PATH);
                            if (tempXElement != null)
                            {
                                XAttribute newXAttribute = tempXElement.Attribute(COMMAND_VALUE_ID_ATTRIBUTE_NAME);
                                if (newXAttribute != null && newXAttribute.Value != null)
                                {
                                    tempXAttribute.Value = newXAttribute.Value;
                                }
                            }
                        }
                    }


                    // The poll interval spinner's Unit element takes its MinimumValue from the
                    // template. Other Unit attributes keep their stored values.
                    XElement tempXElement1 = currentConfigurationXDocument.XPathSelectElement(AUTO_UPDATE_GROUP_PATH + '/' + POLL_FOR_UPDATES_INTERVAL_SPINNER_UNIT_PATH);
                    if (tempXElement1 != null)
                    {
                        XAttribute tempXAttribute = tempXElement1.Attribute(MINIMUM_VALUE_ATTRIBUTE_NAME);
                        if (tempXAttribute != null && tempXAttribute.Value != null)
                        {
                            XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, AUTO_UPDATE_GROUP_PATH + '/' + POLL_FOR_UPDATES_INTERVAL_SPINNER_UNIT_PATH);
                            if (tempXElement != null)
                            {
                                XAttribute newXAttribute = tempXElement.Attribute(MINIMUM_VALUE_ATTRIBUTE_NAME);
                                if (newXAttribute != null && newXAttribute.Value != null)
                                {
                                    tempXAttribute.Value = newXAttribute.Value;
                                }
                            }
                        }
                    }

                    // The snap to map levels toggle takes its Sequence value from the template,
                    // which changes its position among the map group's controls. The element
                    // itself stays where it is in the document.
                    XElement eXElement = currentConfigurationXDocument.XPathSelectElement(MAP_GROUP_CONTROLS_PATH + '/' + SNAP_TO_MAP_LEVELS_TOGGLE_BUTTON_PATH);
                    if (eXElement != null)
                    {
                        XAttribute tempXAttribute = eXElement.Attribute(SEQUENCE_ATTRIBUTE_NAME);
                        if (tempXAttribute != null && tempXAttribute.Value != null)
                        {
                            XElement tempXElement = GetXElementByXPath(newConfigurationXDocument, MAP_GROUP_CONTROLS_PATH + '/' + SNAP_TO_MAP_LEVELS_TOGGLE_BUTTON_PATH);
                            if (tempXElement != null)
                            {
                                XAttribute newXAttribute = tempXElement.Attribute(SEQUENCE_ATTRIBUTE_NAME);
                                if (newXAttribute != null && newXAttribute.Value != null)
                                {
                                    tempXAttribute.Value = newXAttribute.Value;
                                }
                            }
                        }
                    }

                    //remove attribute table group max size
                    eXElement = currentConfigurationXDocument.XPathSelectElement(MAP_TAB_SCALING_PATH + '/' + ATTRIBUTE_TABLE_GROUP_MAX_SIZE_PATH);
                    // Removes the first matching MaxSize for the attribute table group.
                    // XPathSelectElement returns only one element, so any further duplicates stay.
                    if (eXElement != null)
                    {
                        eXElement.Remove();
                    }

                    //remove attribute table group scale

                    IEnumerable<XElement> themeScaleXElements = currentConfigurationXDocument.XPathSelectElements(MAP_TAB_SCALING_PATH + '/' + ATTRIBUTE_TABLE_GROUP_SCALE_PATH);
                    // Unlike the MaxSize removal, every Scale rule for the attribute table group
                    // is collected, so all of them are deleted.
                    if (themeScaleXElements != null)
                    {
                        // The loop walks from the last index down to zero. Removing an element
                        // therefore never shifts an index that has not been visited yet, even when
                        // the sequence is enumerated again for Count and ElementAt.
                        for (int i = themeScaleXElements.Count() - 1; i >= 0; i--)
                        {
                            themeScaleXElements.ElementAt(i).Remove();
                        }
                    }

                    //remove attribute table group
                    eXElement = currentConfigurationXDocument.XPathSelectElement(ATTRIBUTE_TABLE_GROUP_PATH);
                    // The group is removed after its MaxSize and Scale rules, so no scaling entry
                    // is left pointing at a GroupId that has just disappeared.
                    if (eXElement != null)
                    {
                        eXElement.Remove();
                    }


                    //reduce the size of the thickness control by removing its controls
                    eXElement = currentConfigurationXDocument.XPathSelectElement(THEME_GROUP_CONTROLS_PATH + '/' + THEME_BORDER_THICKNESS_LABEL_PATH);
                    // The label and the up and down buttons are removed independently. A ribbon
                    // that has only some of them loses those it has.
                    if (eXElement != null)
                    {
                        eXElement.Remove();
                    }

                    eXElement = currentConfigurationXDocument.XPathSelectElement(THEME_GROUP_CONTROLS_PATH + '/' + THEME_BORDER_THICKNESS_UP_BUTTON_PATH);
                    if (eXElement != null)
                    {
                        eXElement.Remove();
                    }

                    eXElement = currentConfigurationXDocument.XPathSelectElement(THEME_GROUP_CONTROLS_PATH + '/' + THEME_BORDER_THICKNESS_DOWN_BUTTON_PATH);
                    if (eXElement != null)
                    {
                        eXElement.Remove();
                    }

                    //convert the Select By Draw toggle button into a button
                    eXElement = currentConfigurationXDocument.XPathSelectElement(SELECTION_TOOLS_GROUP_CONTROLS_PATH + '/' + SELECT_BY_DRAW_TOGGLE_BUTTON_PATH);
                    // Only the element name changes, so the Id, command and other attributes of
                    // the toggle button are kept on the new Button element. The name has no
                    // namespace, like every path here.
                    if (eXElement != null)
                    {
                        eXElement.Name = "Button";
                    }

                    // Remove the "Open on click" toggle button from the layer configuration group
                    eXElement = currentConfigurationXDocument.XPathSelectElement(LAYER_CONFIGURATION_GROUP_PATH + '/' + OPEN_ON_CLICK_TOGGLE_BUTTON_PATH);
                    // This Controls path is the same string as
                    // CONFIGURE_LAYER_GROUP_CONTROLS_PATH, so the toggle is removed from the group
                    // used for the pop-up fields step.
                    if (eXElement != null)
                    {
                        eXElement.Remove();
                    }


                    // remove old feature attachment button
                    XElement iXElement = GetXElementByXPath(currentConfigurationXDocument, SELECTION_TOOLS_GROUP_PATH + '/' + ATTACHMENT_VIEWER_BUTTON_PATH);
                    // SELECTION_TOOLS_GROUP_PATH also ends in /Controls, just as
                    // SELECTION_TOOLS_GROUP_CONTROLS_PATH does, so the attachment viewer is
                    // searched for in the same element as the Select By Draw button.
                    if (iXElement != null)
                    {
                        iXElement.Remove();
                    }

                }

                // The whole parsed document is serialized, including every edit above. The text
                // between elements is the preserved original whitespace, plus anything copied in
                // with the template elements.
                return currentConfigurationXDocument.ToString();

            }
            catch
            {

            }

            // Only reached after an exception. All edits were made on the parsed copy, so the
            // caller gets its own input back, with none of the changes from earlier steps.
            return currentRibbonXml;
            
        }

        /// <summary>
        /// Returns the first element matching the relative path, or null when the document is null
        /// or nothing matches. This lets callers treat a missing template element like an absent
        /// document.
        /// </summary>
        private static XElement GetXElementByXPath(XDocument doc, string xPath)
        {
            if (doc == null)
                return null;

            // Evaluated from the document node, so the path's first step must name the root
            // element.
            return doc.XPathSelectElement(xPath);
        }
  
    }


}
