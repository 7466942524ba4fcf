// Stand-in for the mapping framework's "service details" command (shows the selected layer's service description). The action runs in the view (a renderer, not rebuilt; SelectedLayerCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class ServiceDetailsCommand : SelectedLayerCommand
    {
    }
}
