// Stand-in for the mapping client API: a layer of Bing Maps tiles in one of its styles, asked for with the site's Bing
// key (fetching and drawing them is the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client.Bing
{
    public class TileLayer : Layer
    {
        /// <summary>
        /// The style of the tiles (such as Road or Aerial).
        /// </summary>
        public string LayerStyle { get; set; }

        /// <summary>
        /// The Bing Maps key the tiles are asked for with.
        /// </summary>
        public string Token { get; set; }
    }
}
