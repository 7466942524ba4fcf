// Stand-in for the mapping framework's "add GeoRSS feed" command (asks for a feed URL and adds it as a layer). The action runs in the view (a renderer, not rebuilt; ViewActionCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class AddGeoRssFeedCommand : ViewActionCommand
    {
    }
}
