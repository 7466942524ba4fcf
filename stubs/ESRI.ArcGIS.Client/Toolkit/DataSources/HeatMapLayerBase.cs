// Stand-in for the mapping client toolkit: the base of heat map layers, which draw the density of their points (drawing
// is the renderer's part, not rebuilt). OnLayerChanged tells that HeatMapPoints changed.
namespace ESRI.ArcGIS.Client.Toolkit.DataSources
{
    using System;
    using ESRI.ArcGIS.Client.Geometry;

    public abstract class HeatMapLayerBase : Layer
    {
        private PointCollection heatMapPoints = new PointCollection();

        public PointCollection HeatMapPoints
        {
            get { return heatMapPoints; }
            set
            {
                heatMapPoints = value;
                OnLayerChanged();
            }
        }

        /// <summary>
        /// Raised when the points or settings of the layer changed and it must be drawn again.
        /// </summary>
        public event EventHandler LayerChanged;

        protected virtual void OnLayerChanged()
        {
            var handler = LayerChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
