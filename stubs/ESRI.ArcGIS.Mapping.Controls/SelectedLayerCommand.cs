// Stand-in for the mapping framework: what its layer commands share: they run on the layer selected in the view, so
// they can run only while one is selected (ViewActionCommand); the selected graphics layer, the extent of graphics and
// telling the view that the selection changed.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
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
        /// Raises the view's SelectionChanged for the graphics that left and joined the selection.
        /// </summary>
        protected static void OnSelectionChanged(IList removed, IList added)
        {
            View.Instance.OnSelectionChanged(new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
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
