// Stand-in for the mapping client API: what gives each graphic of a layer the symbol it is drawn with.
namespace ESRI.ArcGIS.Client
{
    using ESRI.ArcGIS.Client.Symbols;

    public interface IRenderer
    {
        Symbol GetSymbol(Graphic graphic);
    }
}
