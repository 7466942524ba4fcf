// Stand-in for the mapping client API: an area drawn with a fill and a border. (The brushes are kept in untyped fields
// so that the type loads where WPF does not run.)
namespace ESRI.ArcGIS.Client.Symbols
{
    using System.Windows.Media;

    public class FillSymbol : Symbol
    {
        private object fill;
        private object borderBrush;

        public Brush Fill
        {
            get { return fill as Brush; }
            set { fill = value; }
        }

        public Brush BorderBrush
        {
            get { return borderBrush as Brush; }
            set { borderBrush = value; }
        }

        public double BorderThickness { get; set; } = 1;
    }
}
