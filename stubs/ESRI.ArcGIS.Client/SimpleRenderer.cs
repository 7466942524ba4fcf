// Stand-in for the mapping client API: a renderer that draws every graphic with one symbol.
namespace ESRI.ArcGIS.Client
{
    using ESRI.ArcGIS.Client.Symbols;

    public class SimpleRenderer : IRenderer
    {
        public Symbol Symbol { get; set; }

        public Symbol GetSymbol(Graphic graphic)
        {
            return Symbol;
        }
    }
}
