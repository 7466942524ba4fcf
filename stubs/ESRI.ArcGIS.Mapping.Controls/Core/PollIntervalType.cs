// Stand-in for the mapping framework: the unit in which a layer's auto-update interval is shown.
namespace ESRI.ArcGIS.Mapping.Core
{
    public enum PollIntervalType
    {
        Seconds,
        Minutes
    }
}
