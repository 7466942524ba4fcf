// Stand-in for the mapping client API: a graphics layer whose graphics come from a feature service layer (fetching and
// drawing them are the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client
{
    public class FeatureLayer : GraphicsLayer
    {
    }
}
