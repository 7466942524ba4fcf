// Stand-in for the mapping framework: changes the default symbol of a graphics layer (the symbol of its simple
// renderer): size, border width, border and fill colours, or a whole new symbol given as JSON ({"type": class name,
// property: value}, colours as "#AARRGGBB", the form the symbol selector writes). Each change puts a new symbol object
// on the renderer, so that the layer draws again.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Web.Script.Serialization;
    using System.Windows.Media;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Symbols;

    public static class LayerSymbologyHelper
    {
        private const double SizeStep = 2;
        private const double BorderWidthStep = 1;

        public static void IncreaseDefaultSymbolSize(GraphicsLayer layer)
        {
            change<SimpleMarkerSymbol>(layer, s => s.Size += SizeStep);
        }

        public static void DecreaseDefaultSymbolSize(GraphicsLayer layer)
        {
            change<SimpleMarkerSymbol>(layer, s => s.Size = Math.Max(SizeStep, s.Size - SizeStep));
        }

        public static void IncreaseDefaultSymbolBorderWidth(GraphicsLayer layer)
        {
            change<FillSymbol>(layer, s => s.BorderThickness += BorderWidthStep);
            change<LineSymbol>(layer, s => s.Width += BorderWidthStep);
        }

        public static void DecreaseDefaultSymbolBorderWidth(GraphicsLayer layer)
        {
            change<FillSymbol>(layer, s => s.BorderThickness = Math.Max(0, s.BorderThickness - BorderWidthStep));
            change<LineSymbol>(layer, s => s.Width = Math.Max(BorderWidthStep, s.Width - BorderWidthStep));
        }

        public static void ChangeDefaultSymbolBorderColor(GraphicsLayer layer, Color color)
        {
            change<FillSymbol>(layer, s => s.BorderBrush = new SolidColorBrush(color));
            change<LineSymbol>(layer, s => s.Color = new SolidColorBrush(color));
        }

        public static void ChangeDefaultSymbolFillColor(GraphicsLayer layer, Color color)
        {
            change<FillSymbol>(layer, s => s.Fill = new SolidColorBrush(color));
            change<SimpleMarkerSymbol>(layer, s => s.Color = new SolidColorBrush(color));
        }

        /// <summary>
        /// Puts a new symbol, read from its JSON form, on the layer's simple renderer.
        /// </summary>
        public static void ChangeSymbolOnDefaultRenderer(GraphicsLayer layer, string symbolJson)
        {
            if (layer == null || string.IsNullOrEmpty(symbolJson))
                return;
            var json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(symbolJson);
            object typeName;
            if (json == null || !json.TryGetValue("type", out typeName))
                return;
            Type type = typeof(Symbol).Assembly.GetType("ESRI.ArcGIS.Client.Symbols." + typeName);
            if (type == null || !typeof(Symbol).IsAssignableFrom(type) || type.IsAbstract)
                return;
            var symbol = (Symbol)Activator.CreateInstance(type);
            foreach (KeyValuePair<string, object> entry in json)
            {
                PropertyInfo property = type.GetProperty(entry.Key);
                if (property == null || !property.CanWrite || entry.Value == null)
                    continue;
                property.SetValue(symbol, convert(entry.Value, property.PropertyType), null);
            }
            setSymbol(layer, symbol);
        }

        /// <summary>
        /// The default symbol is replaced by a copy of itself, so that the renderer holds a symbol no other layer shares.
        /// </summary>
        public static void ReplaceDefaultFsSimpleMarkerSymbolWithClone(GraphicsLayer layer)
        {
            SimpleRenderer renderer = layer == null ? null : layer.Renderer as SimpleRenderer;
            if (renderer != null && renderer.Symbol != null)
                renderer.Symbol = copy(renderer.Symbol);
        }

        private static void change<T>(GraphicsLayer layer, Action<T> action) where T : Symbol
        {
            SimpleRenderer renderer = layer == null ? null : layer.Renderer as SimpleRenderer;
            T symbol = renderer == null ? null : renderer.Symbol as T;
            if (symbol == null)
                return;
            T changed = (T)copy(symbol);
            action(changed);
            renderer.Symbol = changed;
        }

        private static void setSymbol(GraphicsLayer layer, Symbol symbol)
        {
            SimpleRenderer renderer = layer.Renderer as SimpleRenderer;
            if (renderer == null)
                layer.Renderer = new SimpleRenderer { Symbol = symbol };
            else
                renderer.Symbol = symbol;
        }

        private static Symbol copy(Symbol symbol)
        {
            var copy = (Symbol)Activator.CreateInstance(symbol.GetType());
            foreach (PropertyInfo property in symbol.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(copy, property.GetValue(symbol, null), null);
            }
            return copy;
        }

        private static object convert(object value, Type type)
        {
            if (type == typeof(Brush) || type == typeof(Color))
            {
                var color = (Color)ColorConverter.ConvertFromString(value.ToString());
                return type == typeof(Color) ? (object)color : new SolidColorBrush(color);
            }
            if (type.IsEnum)
                return Enum.Parse(type, value.ToString());
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
