// Stand-in for the mapping framework: the twelve colours of a site theme (text/background, accents, hyperlinks).
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Windows.Media;

    public class ThemeColorSet
    {
        public Color TextBackgroundDark1 { get; set; }

        public Color TextBackgroundLight1 { get; set; }

        public Color TextBackgroundDark2 { get; set; }

        public Color TextBackgroundLight2 { get; set; }

        public Color Accent1 { get; set; }

        public Color Accent2 { get; set; }

        public Color Accent3 { get; set; }

        public Color Accent4 { get; set; }

        public Color Accent5 { get; set; }

        public Color Accent6 { get; set; }

        public Color Hyperlink { get; set; }

        public Color FollowedHyperlink { get; set; }
    }
}
