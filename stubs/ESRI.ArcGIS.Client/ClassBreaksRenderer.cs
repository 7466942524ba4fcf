// Stand-in for the mapping client API: a renderer that gives each range (class) of a numeric attribute its own symbol.
namespace ESRI.ArcGIS.Client
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ESRI.ArcGIS.Client.Symbols;

    public class ClassBreaksRenderer : IRenderer
    {
        public string Field { get; set; }

        public Symbol DefaultSymbol { get; set; }

        public List<ClassBreakInfo> Classes { get; } = new List<ClassBreakInfo>();

        public Symbol GetSymbol(Graphic graphic)
        {
            object value;
            if (graphic == null || Field == null || !graphic.Attributes.TryGetValue(Field, out value) || value == null)
                return DefaultSymbol;
            double number;
            try
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return DefaultSymbol;
            }
            ClassBreakInfo info = Classes.FirstOrDefault(c => number >= c.MinimumValue && number <= c.MaximumValue);
            return info != null ? info.Symbol : DefaultSymbol;
        }
    }
}
