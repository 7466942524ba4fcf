// Stand-in for the mapping framework: restricts which catalog resources are offered (no restriction is used here).
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    [System.Flags]
    public enum Filter
    {
        None = 0
    }
}
