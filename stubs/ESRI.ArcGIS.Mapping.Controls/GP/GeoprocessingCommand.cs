// Stand-in for the mapping framework's geoprocessing tool command (runs a configured geoprocessing task). It keeps its configuration (the task and its parameters) as text; running the task happens in the view (a renderer, not rebuilt; ConfigurableCommand).
namespace ESRI.ArcGIS.Mapping.GP
{
    using ESRI.ArcGIS.Mapping.Controls;

    public class GeoprocessingCommand : ConfigurableCommand
    {
    }
}
