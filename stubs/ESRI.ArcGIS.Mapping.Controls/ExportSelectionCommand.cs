// Stand-in for the mapping framework's "export selection" command (saves the selected features as a file). The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class ExportSelectionCommand : SelectedLayerCommand
    {
    }
}
