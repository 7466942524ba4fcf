// Stand-in for the mapping framework's print command. It keeps its print configuration (the XML the web part stores) and prints in the view (a renderer, not rebuilt; ConfigurableCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class PrintCommand : ConfigurableCommand
    {
    }
}
