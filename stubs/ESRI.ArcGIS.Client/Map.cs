// Stand-in for the mapping client API's map control. A map control is a renderer and is not rebuilt: this one keeps
// its layers (the XAML content of a map document) and its spatial reference, and draws nothing.
namespace ESRI.ArcGIS.Client
{
    using System.Windows.Controls;
    using System.Windows.Markup;
    using ESRI.ArcGIS.Client.Geometry;

    [ContentProperty("Layers")]
    public class Map : Control
    {
        private readonly LayerCollection layers = new LayerCollection();

        public LayerCollection Layers
        {
            get { return layers; }
        }

        public SpatialReference SpatialReference { get; set; }
    
        public bool SnapToLevels { get; set; }

        /// <summary>
        /// The area shown; the renderer fits it to the control's size (here the control is a full-size view of it).
        /// </summary>
        public Envelope Extent { get; set; }

        public event System.EventHandler<MouseEventArgs> MouseClick;

        /// <summary>
        /// Shows the extent of the geometry (a point is shown at the centre of the current extent's size).
        /// </summary>
        public void ZoomTo(ESRI.ArcGIS.Client.Geometry.Geometry geometry)
        {
            if (geometry == null)
                return;
            MapPoint point = geometry as MapPoint;
            if (point != null)
            {
                double halfWidth = Extent == null ? 0 : (Extent.XMax - Extent.XMin) / 2;
                double halfHeight = Extent == null ? 0 : (Extent.YMax - Extent.YMin) / 2;
                Extent = new Envelope(point.X - halfWidth, point.Y - halfHeight, point.X + halfWidth, point.Y + halfHeight) { SpatialReference = point.SpatialReference };
                return;
            }
            Extent = geometry.Extent;
        }

        /// <summary>
        /// The map point under a screen point of the control, from the extent and the control's size.
        /// </summary>
        public MapPoint ScreenToMap(System.Windows.Point screenPoint)
        {
            if (Extent == null || ActualWidth <= 0 || ActualHeight <= 0)
                return null;
            return new MapPoint(
                Extent.XMin + screenPoint.X / ActualWidth * (Extent.XMax - Extent.XMin),
                Extent.YMax - screenPoint.Y / ActualHeight * (Extent.YMax - Extent.YMin),
                SpatialReference);
        }

        public class MouseEventArgs : System.EventArgs
        {
            public MapPoint MapPoint { get; set; }

            public System.Windows.Point ScreenPoint { get; set; }
        }
}
}
