// Stand-in for the mapping framework's attribute table panel: whether it shows only features within the map extent,
// and Refresh, which reloads its rows (raises Refreshed).
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;

    public class AttributeDisplay
    {
        public bool FilterFeaturesByMapExtent { get; set; }

        public event EventHandler Refreshed;

        public void Refresh()
        {
            EventHandler handler = Refreshed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
