// Stand-in for the mapping client toolkit's feature data grid: a data grid whose rows are the graphics of a graphics
// layer; SelectedGraphics are the graphics of the selected rows.
namespace ESRI.ArcGIS.Client.Toolkit
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    public class FeatureDataGrid : DataGrid
    {
        private GraphicsLayer graphicsLayer;

        public GraphicsLayer GraphicsLayer
        {
            get { return graphicsLayer; }
            set
            {
                graphicsLayer = value;
                ItemsSource = value == null ? null : value.Graphics;
            }
        }

        public IList<Graphic> SelectedGraphics
        {
            get { return SelectedItems.OfType<Graphic>().ToList(); }
        }
    }
}
