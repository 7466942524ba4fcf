// Stand-in for the mapping client API: the base of the symbols graphics are drawn with (drawing is the renderer's part, not rebuilt).
namespace ESRI.ArcGIS.Client.Symbols
{
    public abstract class Symbol
    {
    }
}
