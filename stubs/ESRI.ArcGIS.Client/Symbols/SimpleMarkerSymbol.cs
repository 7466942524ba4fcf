// Stand-in for the mapping client API: a point drawn as a simple shape of one colour and size. (The brush is kept in
// an untyped field so that the type loads where WPF does not run.)
namespace ESRI.ArcGIS.Client.Symbols
{
    using System.Windows.Media;

    public class SimpleMarkerSymbol : MarkerSymbol
    {
        private object color;

        public Brush Color
        {
            get { return color as Brush; }
            set { color = value; }
        }

        public double Size { get; set; } = 10;
    }
}
