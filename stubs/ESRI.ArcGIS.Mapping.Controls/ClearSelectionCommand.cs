// Stand-in for the mapping framework's "clear selection" command. The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class ClearSelectionCommand : SelectedLayerCommand
    {
    }
}
