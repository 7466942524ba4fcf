// Stand-in for the mapping framework's "select by drawing" command (draws a shape on the map and selects the features under it). The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class SelectByDrawCommand : SelectedLayerCommand
    {
    }
}
