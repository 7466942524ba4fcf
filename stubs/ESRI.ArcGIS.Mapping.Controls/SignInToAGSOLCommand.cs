// Stand-in for the mapping framework's "sign in to ArcGIS Online" command (shows the sign-in dialog). The action runs in the view (a renderer, not rebuilt; ViewActionCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class SignInToAGSOLCommand : ViewActionCommand
    {
    }
}
