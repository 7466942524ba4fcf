// Stand-in for the mapping client API: a layer of map images drawn by a map service (drawing them is the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client
{
    public class ArcGISDynamicMapServiceLayer : Layer
    {
    }
}
