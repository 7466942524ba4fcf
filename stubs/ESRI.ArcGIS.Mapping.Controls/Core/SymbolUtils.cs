// Stand-in for the mapping framework: a layer's default symbol, the one its renderer gives a graphic with no attributes.
namespace ESRI.ArcGIS.Mapping.Core
{
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Symbols;

    public static class SymbolUtils
    {
        public static Symbol GetDefaultSymbol(GraphicsLayer layer)
        {
            return layer == null || layer.Renderer == null ? null : layer.Renderer.GetSymbol(new Graphic());
        }
    }
}
