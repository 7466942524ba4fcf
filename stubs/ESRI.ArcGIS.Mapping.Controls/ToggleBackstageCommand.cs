// Stand-in for the mapping framework's command that opens or closes the backstage (the map center). The backstage is drawn by the view (a renderer, not rebuilt; ViewActionCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class ToggleBackstageCommand : ViewActionCommand
    {
        /// <summary>
        /// Opens or closes the backstage of the given map center.
        /// </summary>
        public static void ToggleMapCenter(MapCenter mapCenter)
        {
        }
    }
}
