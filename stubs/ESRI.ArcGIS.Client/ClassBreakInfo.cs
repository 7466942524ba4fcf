// Stand-in for the mapping client API: the symbol a class breaks renderer gives values from MinimumValue up to MaximumValue.
namespace ESRI.ArcGIS.Client
{
    using ESRI.ArcGIS.Client.Symbols;

    public class ClassBreakInfo
    {
        public double MinimumValue { get; set; }

        public double MaximumValue { get; set; }

        public Symbol Symbol { get; set; }
    }
}
