// Stand-in for the mapping client application's tool panels: the panels of the current application, loaded from and
// written back to the tools configuration XML (<ToolPanels><ToolPanel Name="..."> ... </ToolPanel></ToolPanels>).
namespace ESRI.ArcGIS.Client.Application
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;
    using ESRI.ArcGIS.Client.Application.Controls;

    public class ToolPanels : Collection<ToolPanel>
    {
        private static readonly ToolPanels current = new ToolPanels();

        public static ToolPanels Current
        {
            get { return current; }
        }

        public void LoadToolPanelsXml(string xml)
        {
            Clear();
            if (string.IsNullOrEmpty(xml))
                return;
            foreach (XElement panel in XElement.Parse(xml).Elements("ToolPanel"))
                Add(new ToolPanel { Name = (string)panel.Attribute("Name"), Configuration = panel });
        }

        public string GetToolPanelsXml()
        {
            return new XElement("ToolPanels", this.Select(p => p.Configuration != null
                ? new XElement(p.Configuration)
                : new XElement("ToolPanel", new XAttribute("Name", p.Name ?? string.Empty)))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
