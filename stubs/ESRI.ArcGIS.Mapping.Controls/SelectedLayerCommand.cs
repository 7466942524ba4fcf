// Stand-in for the mapping framework: what its layer commands share: they run on the layer selected in the view, so
// they can run only while one is selected (ViewActionCommand); the selected graphics layer and the extent of graphics.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;

    public abstract class SelectedLayerCommand : ViewActionCommand
    {
        public override bool CanExecute(object parameter)
        {
            return View.Instance != null && View.Instance.SelectedLayer != null;
        }

        /// <summary>
        /// The selected layer when it is a graphics layer, else null.
        /// </summary>
        protected static GraphicsLayer SelectedGraphicsLayer
        {
            get { return View.Instance == null ? null : View.Instance.SelectedLayer as GraphicsLayer; }
        }

        /// <summary>
        /// Shows the extent of the graphics in the view's map: the envelope around them, or the one point they are.
        /// </summary>
        protected static void ZoomToGraphics(IEnumerable<Graphic> graphics)
        {
            List<Envelope> extents = graphics.Where(g => g.Geometry != null).Select(g => g.Geometry.Extent).Where(e => e != null).ToList();
            if (extents.Count == 0)
                return;
            var extent = new Envelope(extents.Min(e => e.XMin), extents.Min(e => e.YMin), extents.Max(e => e.XMax), extents.Max(e => e.YMax)) { SpatialReference = extents[0].SpatialReference };
            if (extent.Width == 0 && extent.Height == 0)
                View.Instance.Map.ZoomTo(extent.GetCenter());
            else
                View.Instance.Map.ZoomTo(extent);
        }
    }
}
