// Builds the map web part's ribbon: reads the embedded ribbon definition with every system command (labels
// taken from the web parts' Strings), turns ribbon XML into the RibbonConfiguration the map application edits
// and back, fills the base map gallery from the Base Maps list, keeps only the allowed controls, and in edit
// mode gives configurable controls a Configure entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    /// <summary>
    /// BuildRibbonConfigurationFromRibbonXml turns ribbon XML into a RibbonConfiguration and
    /// prefixes ids with the component id; the other public methods change an XmlDocument in place:
    /// resolving "~site", filling base map galleries, removing disallowed controls and wrapping
    /// configurable controls in flyouts.
    /// </summary>
    public static class RibbonBuilder
    {
        /// <summary>
        /// Embedded ribbon files are named with this prefix followed by the file name.
        /// </summary>
        private const string ResourcePrefix = "ESRI.ArcGIS.Mapping.SharePoint.WebParts.Ribbon.";
        /// <summary>
        /// Marker inside a control's CommandValueId that says the control can be configured.
        /// </summary>
        private const string ConfigurationSuffix = "SupportsConfiguration=true";
        /// <summary>
        /// Command namespace of the map web part; the base map gallery command is this plus
        /// ".Commands.BaseMapGallery".
        /// </summary>
        private const string CommandPrefix = "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart";

        /// <summary>
        /// The ribbon with all system commands, ids without a component id.
        /// </summary>
        public static string GetRibbonConfigurationXmlWithAllSystemCommands()
        {
            var document = loadResource("RibbonConfiguration.xml");
            // Every attribute whose value begins with "$Resources:" is replaced by the Strings
            // entry named after the prefix: Substring(11) drops its 11 characters, so
            // "$Resources:Zoom" reads key "Zoom"; a missing key yields an empty string.
            foreach (XmlAttribute attribute in document.SelectNodes("//@*"))
            {
                if (attribute.Value.StartsWith("$Resources:", StringComparison.Ordinal))
                {
                    attribute.Value = Resources.Strings.ResourceManager.GetString(attribute.Value.Substring(11), Resources.Strings.Culture) ?? string.Empty;
                }
            }
            // Only the root element's markup is returned, without an XML declaration; ids are left
            // as written in the file.
            return document.DocumentElement.OuterXml;
        }

        /// <summary>
        /// The group templates the ribbon's groups name.
        /// </summary>
        public static string GetRibbonTemplateXml()
        {
            return loadResource("RibbonTemplates.xml").DocumentElement.OuterXml;
        }

        public static RibbonConfiguration GetRibbonConfigurationWithAllSystemCommands(string componentId)
        {
            // The system ribbon is read fresh and its ids are prefixed with componentId.
            return BuildRibbonConfigurationFromRibbonXml(GetRibbonConfigurationXmlWithAllSystemCommands(), componentId);
        }

        /// <summary>
        /// Reads ribbon XML into tabs, groups and controls. Tab, group and control ids that do not carry the
        /// component id yet get it in front. Returns null when the XML cannot be read.
        /// </summary>
        public static RibbonConfiguration BuildRibbonConfigurationFromRibbonXml(string ribbonXml, string componentId)
        {
            // Null, empty or malformed XML gives null rather than an empty configuration.
            if (string.IsNullOrEmpty(ribbonXml))
            {
                return null;
            }
            XElement root;
            try
            {
                root = XElement.Parse(ribbonXml);
            }
            catch (XmlException)
            {
                return null;
            }
            var configuration = new RibbonConfiguration { Tabs = new List<RibbonTab>() };
            // Only Tab elements directly under the root are read; other children are ignored.
            foreach (XElement tabElement in root.Elements("Tab"))
            {
                var tab = new RibbonTab
                {
                    Id = prefixed((string)tabElement.Attribute("Id"), componentId),
                    Title = (string)tabElement.Attribute("Title"),
                    Description = (string)tabElement.Attribute("Description"),
                    Command = (string)tabElement.Attribute("Command"),
                    Groups = new List<RibbonGroup>(),
                    MaxSizeInfos = new List<GroupScalingInfo>(),
                    SizeInfos = new List<GroupScalingInfo>()
                };
                // MaxSize entries go to MaxSizeInfos and every other Scaling child to SizeInfos;
                // their GroupIds are prefixed the same way so they still name their groups.
                foreach (XElement scale in tabElement.Elements("Scaling").Elements())
                {
                    var info = new GroupScalingInfo { GroupId = prefixed((string)scale.Attribute("GroupId"), componentId), Size = (string)scale.Attribute("Size") };
                    (scale.Name.LocalName == "MaxSize" ? tab.MaxSizeInfos : tab.SizeInfos).Add(info);
                }
                foreach (XElement groupElement in tabElement.Elements("Groups").Elements("Group"))
                {
                    var group = new RibbonGroup
                    {
                        Id = prefixed((string)groupElement.Attribute("Id"), componentId),
                        Title = (string)groupElement.Attribute("Title"),
                        Description = (string)groupElement.Attribute("Description"),
                        Command = (string)groupElement.Attribute("Command"),
                        Template = (string)groupElement.Attribute("Template"),
                        Image32by32Popup = (string)groupElement.Attribute("Image32by32Popup"),
                        Controls = new List<RibbonControl>(),
                        Parent = tab
                    };
                    // Every element under a group's Controls becomes a control, whatever its
                    // element type.
                    foreach (XElement controlElement in groupElement.Elements("Controls").Elements())
                    {
                        // The prefixed id is written back onto the element before RibbonXml is
                        // taken from it, so the stored markup and the control's ID agree; for
                        // example componentId "wp1" turns "Map.Zoom" into "wp1_Map.Zoom".
                        controlElement.SetAttributeValue("Id", prefixed((string)controlElement.Attribute("Id"), componentId));
                        string commandValueId = (string)controlElement.Attribute("CommandValueId");
                        // ToggleButton elements become toggle buttons; the configuration and
                        // custom flags come from substrings of CommandValueId and are false when
                        // it is missing.
                        group.Controls.Add(new RibbonControl((string)controlElement.Attribute("Id"))
                        {
                            Title = (string)controlElement.Attribute("LabelText"),
                            Description = (string)controlElement.Attribute("ToolTipDescription"),
                            DisplayIcon = (string)controlElement.Attribute("Image32by32"),
                            Command = (string)controlElement.Attribute("Command"),
                            QueryCommand = (string)controlElement.Attribute("QueryCommand"),
                            CommandValueId = commandValueId,
                            IsToggleButton = controlElement.Name.LocalName == "ToggleButton",
                            SupportsConfiguration = commandValueId != null && commandValueId.Contains(ConfigurationSuffix),
                            IsCustomControl = commandValueId != null && commandValueId.Contains("IsCustomCommand=true"),
                            RibbonXml = controlElement.ToString(SaveOptions.DisableFormatting),
                            Parent = group
                        });
                    }
                    tab.Groups.Add(group);
                }
                configuration.Tabs.Add(tab);
            }
            return configuration;
        }

        /// <summary>
        /// Puts the web's server relative url in place of "~site" in every attribute (icons stored in the site).
        /// </summary>
        public static void ProcessRibbonXmlForSiteRelativeUrls(XmlDocument ribbonXml, string serverRelativeUrl)
        {
            // The trailing slash is trimmed, so "~site/images/a.png" with "/sites/x/" becomes
            // "/sites/x/images/a.png"; a null url gives "/images/a.png".
            string siteUrl = (serverRelativeUrl ?? string.Empty).TrimEnd('/');
            foreach (XmlAttribute attribute in ribbonXml.SelectNodes("//@*"))
            {
                // Matched without regard to case, and every occurrence in a value is replaced.
                if (attribute.Value.IndexOf("~site", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    attribute.Value = Regex.Replace(attribute.Value, "~site", siteUrl, RegexOptions.IgnoreCase);
                }
            }
        }

        /// <summary>
        /// Fills each base map gallery of the ribbon (a Gallery with the BaseMapGallery command) with one button per
        /// base map of the current web's Base Maps list; a button sends ChangeBaseMap with the base map's index.
        /// </summary>
        public static void BuildBaseMapsGallery(XmlDocument ribbonXml)
        {
            string galleryCommand = CommandPrefix + ".Commands.BaseMapGallery";
            // Matching galleries are collected into a list first because the loop body changes the
            // document.
            foreach (XmlElement gallery in ribbonXml.SelectNodes("//Gallery[@Command='" + galleryCommand + "']").Cast<XmlElement>().ToList())
            {
                string id = gallery.GetAttribute("Id");
                // Id and Command are read before the call and set again after it, so each gallery
                // keeps them whatever the helper writes.
                Utils.BuildBaseMapsGalleryDropDown(ribbonXml, gallery, CommandPrefix);
                gallery.SetAttribute("Id", id);
                gallery.SetAttribute("Command", galleryCommand);
            }
        }

        /// <summary>
        /// Removes every control that is not an allowed candidate, then the groups and tabs left empty, and
        /// returns the ids of the tabs that remain.
        /// </summary>
        public static void FilterRibbonBasedOnAllowedCandidates(XmlDocument ribbonXml, List<RibbonControl> allowedControls, string activeTabId, string componentId, out List<string> rootNames)
        {
            // Only non-null controls with IsAllowed count; a null list allows nothing, which
            // removes every tab and leaves rootNames empty. Ids are compared exactly, case
            // included.
            var allowedIds = new HashSet<string>((allowedControls ?? new List<RibbonControl>()).Where(c => c != null && c.IsAllowed).Select(c => c.ID));
            rootNames = new List<string>();
            // Tabs, groups and controls are copied into lists before looping because nodes are
            // removed while iterating.
            foreach (XmlElement tab in ribbonXml.DocumentElement.SelectNodes("Tab").Cast<XmlElement>().ToList())
            {
                foreach (XmlElement group in tab.SelectNodes("Groups/Group").Cast<XmlElement>().ToList())
                {
                    XmlNode controls = group.SelectSingleNode("Controls");
                    if (controls != null)
                    {
                        foreach (XmlElement control in controls.ChildNodes.OfType<XmlElement>().ToList())
                        {
                            if (!allowedIds.Contains(control.GetAttribute("Id")))
                            {
                                controls.RemoveChild(control);
                            }
                        }
                    }
                    // A group with no Controls element, or none left, is removed together with the
                    // Scaling entries that name it, so no scaling entry points at a missing group.
                    if (controls == null || !controls.ChildNodes.OfType<XmlElement>().Any())
                    {
                        string groupId = group.GetAttribute("Id");
                        group.ParentNode.RemoveChild(group);
                        foreach (XmlElement scale in tab.SelectNodes("Scaling/*").Cast<XmlElement>().Where(s => s.GetAttribute("GroupId") == groupId).ToList())
                        {
                            scale.ParentNode.RemoveChild(scale);
                        }
                    }
                }
                // A tab is kept, and its id reported, only while it has at least one group; ids
                // come out in document order.
                if (tab.SelectSingleNode("Groups/Group") == null)
                {
                    tab.ParentNode.RemoveChild(tab);
                }
                else
                {
                    rootNames.Add(tab.GetAttribute("Id"));
                }
            }
        }

        /// <summary>
        /// In edit mode each control that supports configuration becomes a flyout holding the control itself and
        /// a Configure button; returns the Configure commands added.
        /// </summary>
        public static List<string> MakeExtensionControlsConfigurableInEditMode(XmlDocument ribbonXml, string componentId)
        {
            var configureCommands = new List<string>();
            // Only controls under a ContextualGroup root are considered; a ribbon with another
            // root is left unchanged and an empty list is returned.
            foreach (XmlElement control in ribbonXml.SelectNodes("/ContextualGroup/Tab/Groups/Group/Controls/*").Cast<XmlElement>().ToList())
            {
                string commandValueId = control.GetAttribute("CommandValueId");
                // The marker is matched here without regard to case; controls without it are left
                // as they are.
                if (commandValueId.IndexOf(ConfigurationSuffix, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                string id = control.GetAttribute("Id");
                string command = control.GetAttribute("Command");
                // For "A.Zoom.Command" the base is "A.Zoom", the Configure command
                // "A.Zoom.Configure.Command" and the flyout command "A.Zoom.FlyoutAnchor.Command";
                // a command without the ".Command" ending is used whole as the base.
                string commandBase = command.EndsWith(".Command", StringComparison.Ordinal) ? command.Substring(0, command.Length - ".Command".Length) : command;
                string configureCommand = commandBase + ".Configure.Command";

                XmlDocument document = control.OwnerDocument;
                XmlElement flyout = document.CreateElement("FlyoutAnchor");
                // The flyout takes the control's display attributes and its Id, so it stands in
                // the control's place under the same id, while the menu parts get ids derived from
                // it.
                copyAttributes(control, flyout, "Sequence", "LabelText", "ToolTipTitle", "ToolTipDescription", "Image16by16", "Image32by32", "TemplateAlias");
                flyout.SetAttribute("Id", id);
                flyout.SetAttribute("Command", commandBase + ".FlyoutAnchor.Command");
                XmlElement menu = appendElement(flyout, "Menu", id + ".Menu");
                XmlElement section = appendElement(menu, "MenuSection", id + ".Menu.MenuSection");
                XmlElement controls = appendElement(section, "Controls", id + ".Menu.MenuSection.Controls");

                // The Execute button keeps the original command, CommandValueId and QueryCommand,
                // so running the control behaves as before.
                XmlElement execute = appendElement(controls, "Button", id + ".Execute");
                copyAttributes(control, execute, "Image16by16", "Image32by32", "CommandValueId", "QueryCommand");
                execute.SetAttribute("LabelText", Resources.Strings.Execute);
                execute.SetAttribute("ToolTipTitle", Resources.Strings.ExecuteCommand);
                execute.SetAttribute("Command", command);

                XmlElement configure = appendElement(controls, "Button", id + ".Configure");
                configure.SetAttribute("LabelText", Resources.Strings.Configure);
                configure.SetAttribute("ToolTipTitle", Resources.Strings.ConfigureCommand);
                configure.SetAttribute("Command", configureCommand);

                // Replacing only after the flyout is complete keeps the control's position among
                // its siblings.
                control.ParentNode.ReplaceChild(flyout, control);
                configureCommands.Add(configureCommand);
            }
            return configureCommands;
        }

        private static XmlElement appendElement(XmlElement parent, string name, string id)
        {
            // The element is created in the parent's own document, which AppendChild requires, and
            // is added as the last child.
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            element.SetAttribute("Id", id);
            parent.AppendChild(element);
            return element;
        }

        private static void copyAttributes(XmlElement from, XmlElement to, params string[] names)
        {
            foreach (string name in names)
            {
                // Attributes the source lacks are skipped rather than set empty.
                if (from.HasAttribute(name))
                {
                    to.SetAttribute(name, from.GetAttribute(name));
                }
            }
        }

        // The tabs, groups and controls a user adds keep their GUID ids: the map application registers
        // "{guid}.Command" for them and tells them from the system ones by those ids.
        private static string prefixed(string id, string componentId)
        {
            // The id is returned unchanged when it or the component id is empty, when it already
            // starts with the component id and "_", or when it is a GUID, so prefixing twice has
            // no effect: "wp1_Map" stays "wp1_Map".
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(componentId) || id.StartsWith(componentId + "_", StringComparison.Ordinal) || SharepointUtils.isGUID(id))
            {
                return id;
            }
            return string.Format("{0}_{1}", componentId, id);
        }

        private static XmlDocument loadResource(string name)
        {
            // Each call reads the resource into a new document, so callers can change the result
            // freely.
            using (Stream stream = typeof(RibbonBuilder).Assembly.GetManifestResourceStream(ResourcePrefix + name))
            {
                var document = new XmlDocument();
                document.Load(stream);
                return document;
            }
        }
    }
}
