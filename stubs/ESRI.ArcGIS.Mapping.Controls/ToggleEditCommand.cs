// Stand-in for the mapping framework's command that shows or hides the editor panel. The action runs in the view (a renderer, not rebuilt; ViewActionCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class ToggleEditCommand : ViewActionCommand
    {
    }
}
