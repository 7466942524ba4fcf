// Stand-in for the mapping client application's tool panel (a toolbar of tools): its name and tools' XML; Refresh
// re-evaluates which tools are enabled (drawn by the renderer, not rebuilt: raises Refreshed).
namespace ESRI.ArcGIS.Client.Application.Controls
{
    using System;
    using System.Xml.Linq;

    public class ToolPanel
    {
        public string Name { get; set; }

        public XElement Configuration { get; set; }

        public event EventHandler Refreshed;

        public void Refresh()
        {
            EventHandler handler = Refreshed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
