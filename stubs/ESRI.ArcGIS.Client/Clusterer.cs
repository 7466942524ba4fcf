// Stand-in for the mapping client API: groups the points of a graphics layer that lie close together (drawing the
// clusters is the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client
{
    public abstract class Clusterer
    {
        /// <summary>
        /// The distance in pixels within which points join one cluster.
        /// </summary>
        public int Radius { get; set; } = 20;
    }
}
