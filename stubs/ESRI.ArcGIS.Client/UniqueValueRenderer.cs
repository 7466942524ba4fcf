// Stand-in for the mapping client API: a renderer that gives each value of an attribute field its own symbol.
namespace ESRI.ArcGIS.Client
{
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Client.Symbols;

    public class UniqueValueRenderer : IRenderer
    {
        public string Field { get; set; }

        public Symbol DefaultSymbol { get; set; }

        public List<UniqueValueInfo> Infos { get; } = new List<UniqueValueInfo>();

        public Symbol GetSymbol(Graphic graphic)
        {
            object value;
            if (graphic == null || Field == null || !graphic.Attributes.TryGetValue(Field, out value))
                return DefaultSymbol;
            UniqueValueInfo info = Infos.FirstOrDefault(i => Equals(i.Value, value) || (i.Value != null && value != null && i.Value.ToString() == value.ToString()));
            return info != null ? info.Symbol : DefaultSymbol;
        }
    }
}
