// Stand-in for the mapping framework: writes a symbol as JSON, its kind ("type", the class name) and each of its
// settings that is a number, text, flag, choice or color (colors as "#AARRGGBB").
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Web.Script.Serialization;
    using System.Windows.Media;
    using ESRI.ArcGIS.Client.Symbols;

    public static class SymbolJsonHelper
    {
        public static string SymbolToJsonString(Symbol symbol)
        {
            if (symbol == null)
                return null;
            var json = new Dictionary<string, object> { { "type", symbol.GetType().Name } };
            foreach (PropertyInfo property in symbol.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                    continue;
                object value = property.GetValue(symbol, null);
                var brush = value as SolidColorBrush;
                if (value is Color || brush != null)
                    json[property.Name] = (brush != null ? brush.Color : (Color)value).ToString();
                else if (value is string || value is bool || value is double || value is int || value is float)
                    json[property.Name] = value;
                else if (value is Enum)
                    json[property.Name] = value.ToString();
            }
            return new JavaScriptSerializer().Serialize(json);
        }
    }
}
