// Stand-in for the mapping client API: a layer of cached map tiles from a map service (drawing them is the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client
{
    public class ArcGISTiledMapServiceLayer : Layer
    {
        /// <summary>
        /// The address of the map service.
        /// </summary>
        public string Url { get; set; }
    }
}
