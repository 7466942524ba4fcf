// Stand-in for the mapping framework: the tabs of a web part ribbon, written back as the ribbon's
// contextual group XML (the form the web part stores and registers).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Linq;

    [DataContract]
    public class RibbonConfiguration
    {
        [DataMember]
        public List<RibbonTab> Tabs { get; set; }

        /// <summary>
        /// Writes the contextual group with every tab, group and control; when onlyAllowed is set, controls
        /// that are not allowed are left out.
        /// </summary>
        public string ToRibbonXml(bool onlyAllowed)
        {
            var root = new XElement("ContextualGroup",
                new XAttribute("Id", "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon"),
                new XAttribute("ContextualGroupId", "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon"),
                new XAttribute("Title", ""),
                new XAttribute("Color", "Orange"),
                new XAttribute("Sequence", "502"),
                new XAttribute("Command", "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.EnableContextualGroup"));
            int tabSequence = 100;
            foreach (RibbonTab tab in Tabs ?? new List<RibbonTab>())
            {
                var scaling = new XElement("Scaling", new XAttribute("Id", tab.Id + ".Scaling"));
                foreach (GroupScalingInfo info in tab.MaxSizeInfos ?? new List<GroupScalingInfo>())
                {
                    scaling.Add(new XElement("MaxSize", new XAttribute("Id", info.GroupId + ".MaxSize"), new XAttribute("GroupId", info.GroupId), new XAttribute("Size", info.Size ?? "")));
                }
                foreach (GroupScalingInfo info in tab.SizeInfos ?? new List<GroupScalingInfo>())
                {
                    scaling.Add(new XElement("Scale", new XAttribute("Id", info.GroupId + ".Scale"), new XAttribute("GroupId", info.GroupId), new XAttribute("Size", info.Size ?? "")));
                }
                var groups = new XElement("Groups", new XAttribute("Id", tab.Id + ".Groups"));
                int groupSequence = 10;
                foreach (RibbonGroup group in tab.Groups ?? new List<RibbonGroup>())
                {
                    var controls = new XElement("Controls", new XAttribute("Id", group.Id + ".Controls"));
                    int controlSequence = 10;
                    foreach (RibbonControl control in group.Controls ?? new List<RibbonControl>())
                    {
                        if (onlyAllowed && !control.IsAllowed)
                        {
                            continue;
                        }
                        controls.Add(string.IsNullOrEmpty(control.RibbonXml) ? buildControl(control, controlSequence) : XElement.Parse(control.RibbonXml));
                        controlSequence += 10;
                    }
                    var groupElement = new XElement("Group",
                        new XAttribute("Id", group.Id ?? ""),
                        new XAttribute("Title", group.Title ?? ""),
                        new XAttribute("Description", group.Description ?? ""),
                        new XAttribute("Command", group.Command ?? ""),
                        new XAttribute("Sequence", groupSequence),
                        new XAttribute("Template", group.Template ?? "ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Ribbon.Templates.Flexible"));
                    if (!string.IsNullOrEmpty(group.Image32by32Popup))
                    {
                        groupElement.Add(new XAttribute("Image32by32Popup", group.Image32by32Popup));
                    }
                    groupElement.Add(controls);
                    groups.Add(groupElement);
                    groupSequence += 10;
                }
                root.Add(new XElement("Tab",
                    new XAttribute("Id", tab.Id ?? ""),
                    new XAttribute("Title", tab.Title ?? ""),
                    new XAttribute("Description", tab.Description ?? ""),
                    new XAttribute("Command", tab.Command ?? ""),
                    new XAttribute("Sequence", tabSequence),
                    scaling, groups));
                tabSequence += 100;
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static XElement buildControl(RibbonControl control, int sequence)
        {
            var element = new XElement(control.IsToggleButton ? "ToggleButton" : "Button",
                new XAttribute("Id", control.ID ?? ""),
                new XAttribute("Sequence", sequence),
                new XAttribute("LabelText", control.Title ?? ""),
                new XAttribute("ToolTipTitle", control.Title ?? ""),
                new XAttribute("ToolTipDescription", control.Description ?? ""),
                new XAttribute("Command", control.Command ?? ""),
                new XAttribute("TemplateAlias", "o1"));
            if (!string.IsNullOrEmpty(control.DisplayIcon))
            {
                element.Add(new XAttribute("Image16by16", control.DisplayIcon), new XAttribute("Image32by32", control.DisplayIcon));
            }
            if (!string.IsNullOrEmpty(control.QueryCommand))
            {
                element.Add(new XAttribute("QueryCommand", control.QueryCommand));
            }
            if (!string.IsNullOrEmpty(control.CommandValueId))
            {
                element.Add(new XAttribute("CommandValueId", control.CommandValueId));
            }
            return element;
        }
    }
}
