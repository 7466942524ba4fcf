// Stand-in for the mapping client API: the clusterer that draws a cluster as a flare of its points, up to a maximum
// count (drawing is the renderer's part, not rebuilt). (The brushes are kept in untyped fields so that the type loads
// where WPF does not run.)
namespace ESRI.ArcGIS.Client
{
    using System.Windows.Media;

    public class FlareClusterer : Clusterer
    {
        private object flareBackground;
        private object flareForeground;

        public int MaximumFlareCount { get; set; } = 10;

        public Brush FlareBackground
        {
            get { return flareBackground as Brush; }
            set { flareBackground = value; }
        }

        public Brush FlareForeground
        {
            get { return flareForeground as Brush; }
            set { flareForeground = value; }
        }
    }
}
