// Stand-in for the mapping framework: the base of its point symbols, with a size and the point of the symbol (0..1
// of its width and height) that sits on the location.
namespace ESRI.ArcGIS.Mapping.Core.Symbols
{
    public abstract class MarkerSymbol : ESRI.ArcGIS.Client.Symbols.MarkerSymbol
    {
        public double Size { get; set; } = 10;

        public double OriginX { get; set; }

        public double OriginY { get; set; }
    }
}
