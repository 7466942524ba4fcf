// Stand-in for the mapping client API: the symbol a unique value renderer gives graphics with one attribute value.
namespace ESRI.ArcGIS.Client
{
    using ESRI.ArcGIS.Client.Symbols;

    public class UniqueValueInfo
    {
        public object Value { get; set; }

        public Symbol Symbol { get; set; }
    }
}
