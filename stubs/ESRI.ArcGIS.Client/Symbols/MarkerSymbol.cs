// Stand-in for the mapping client API: the base of the symbols points are drawn with.
namespace ESRI.ArcGIS.Client.Symbols
{
    public abstract class MarkerSymbol : Symbol
    {
        public double OffsetX { get; set; }

        public double OffsetY { get; set; }
    }
}
