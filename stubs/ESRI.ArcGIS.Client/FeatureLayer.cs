// Stand-in for the mapping client API: a graphics layer whose graphics come from a feature service layer (fetching and
// drawing them are the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client
{
    public class FeatureLayer : GraphicsLayer
    {
    
        public enum QueryMode
        {
            Snapshot,
            OnDemand,
            SelectionOnly
        }

        public QueryMode Mode { get; set; }

        public bool DisableClientCaching { get; set; }

        public int OnDemandCacheSize { get; set; } = 1000;

        /// <summary>
        /// The area features are requested for (null for the whole layer).
        /// </summary>
        public ESRI.ArcGIS.Client.Geometry.Geometry Geometry { get; set; }

        /// <summary>
        /// The service's description of the layer, once it is known.
        /// </summary>
        public ESRI.ArcGIS.Client.FeatureService.FeatureLayerInfo LayerInfo { get; set; }

        public event System.EventHandler UpdateCompleted;

        /// <summary>
        /// Requests the features again (fetching is the renderer's part, not rebuilt) and raises UpdateCompleted.
        /// </summary>
        public void Update()
        {
            var handler = UpdateCompleted;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }
}
}
