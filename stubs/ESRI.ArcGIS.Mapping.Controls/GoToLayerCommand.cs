// Stand-in for the mapping framework's "zoom to layer" command. The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class GoToLayerCommand : SelectedLayerCommand
    {
    }
}
