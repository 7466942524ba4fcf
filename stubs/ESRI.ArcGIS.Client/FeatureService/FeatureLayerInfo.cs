// Stand-in for the mapping client API: what a feature service says about one of its layers.
namespace ESRI.ArcGIS.Client.FeatureService
{
    public class FeatureLayerInfo
    {
        public bool HasAttachments { get; set; }
    }
}
