// Stand-in for the mapping framework: a symbol as a symbol provider hands it out.
namespace ESRI.ArcGIS.Mapping.Core
{
    using ESRI.ArcGIS.Client.Symbols;

    public class SymbolDescription
    {
        public Symbol Symbol { get; set; }
    }
}
