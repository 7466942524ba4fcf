// Stand-in for the mapping framework's "sign out from ArcGIS Online" command. The action runs in the view (a renderer, not rebuilt; ViewActionCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class SignOutFromAGSOLCommand : ViewActionCommand
    {
    }
}
