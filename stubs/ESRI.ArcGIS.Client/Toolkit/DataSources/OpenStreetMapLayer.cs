// Stand-in for the mapping client toolkit: a layer of OpenStreetMap's map tiles (fetching and drawing them is the
// renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client.Toolkit.DataSources
{
    public class OpenStreetMapLayer : Layer
    {
    }
}
