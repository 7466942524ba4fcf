// Stand-in for the mapping client API: a line drawn with one colour and width. (The brush is kept in an untyped field
// so that the type loads where WPF does not run.)
namespace ESRI.ArcGIS.Client.Symbols
{
    using System.Windows.Media;

    public class LineSymbol : Symbol
    {
        private object color;

        public Brush Color
        {
            get { return color as Brush; }
            set { color = value; }
        }

        public double Width { get; set; } = 1;
    }
}
