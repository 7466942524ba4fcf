// Stand-in for the mapping framework's "find nearby" command (buffers the selected features and searches a layer within it). The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class FindNearbyCommand : SelectedLayerCommand
    {
    }
}
