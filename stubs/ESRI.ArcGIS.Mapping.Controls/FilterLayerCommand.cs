// Stand-in for the mapping framework's "filter layer" command (asks for a query that limits the features of the selected feature layer). The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class FilterLayerCommand : SelectedLayerCommand
    {
    }
}
