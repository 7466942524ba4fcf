// Stand-in for the mapping framework's "select all" command (selects every feature of the selected layer). The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class SelectAllCommand : SelectedLayerCommand
    {
    }
}
