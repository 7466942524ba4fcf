// Stand-in for the mapping framework: a point symbol drawn with an image (the fill brush). (The brush is kept in an
// untyped field so that the type loads where WPF does not run.)
namespace ESRI.ArcGIS.Mapping.Core.Symbols
{
    using System.Windows.Media;

    public class ImageFillSymbol : MarkerSymbol
    {
        private object fill;

        public Brush Fill
        {
            get { return fill as Brush; }
            set { fill = value; }
        }
    }
}
