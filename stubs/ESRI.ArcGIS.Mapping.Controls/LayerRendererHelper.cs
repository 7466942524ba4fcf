// Stand-in for the mapping framework: changes how a graphics layer is classified. ChangeRenderer puts a simple, unique
// value or class breaks renderer on the layer, classifying by the attribute field given (unique values: one class per
// value found in the layer; class breaks: five equal ranges between the smallest and largest value); the classes take
// colours spread evenly around the colour wheel, on symbols of the layer's geometry type. ChangeAttributeForRenderer
// classifies the current renderer by another field; ApplyColorRampGradientBrushToRenderer recolours the classes along
// a gradient.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Media;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Symbols;
    using ESRI.ArcGIS.Mapping.Core;

    public static class LayerRendererHelper
    {
        private const int ClassBreakCount = 5;

        public static FieldInfo ChangeRenderer(GraphicsLayer layer, string rendererType, FieldInfo field)
        {
            if (layer == null)
                return null;
            Symbol defaultSymbol = SymbolUtils.GetDefaultSymbol(layer) ?? newSymbol(layer, Colors.Gray);
            if (field == null || rendererType == "SimpleRenderer")
            {
                layer.Renderer = new SimpleRenderer { Symbol = defaultSymbol };
                layer.SetRendererAttributeDisplayName(null);
                return null;
            }
            if (rendererType == "ClassBreaksRenderer")
            {
                List<double> values = layer.Graphics.Select(g => number(g, field.Name)).Where(v => v.HasValue).Select(v => v.Value).ToList();
                var renderer = new ClassBreaksRenderer { Field = field.Name, DefaultSymbol = defaultSymbol };
                if (values.Count > 0)
                {
                    double min = values.Min(), step = (values.Max() - min) / ClassBreakCount;
                    for (int i = 0; i < ClassBreakCount; i++)
                    {
                        renderer.Classes.Add(new ClassBreakInfo
                        {
                            MinimumValue = min + i * step,
                            MaximumValue = i == ClassBreakCount - 1 ? values.Max() : min + (i + 1) * step,
                            Symbol = newSymbol(layer, hue(i, ClassBreakCount))
                        });
                    }
                }
                layer.Renderer = renderer;
            }
            else
            {
                List<object> values = layer.Graphics.Select(g => value(g, field.Name)).Where(v => v != null).Distinct().ToList();
                var renderer = new UniqueValueRenderer { Field = field.Name, DefaultSymbol = defaultSymbol };
                for (int i = 0; i < values.Count; i++)
                    renderer.Infos.Add(new UniqueValueInfo { Value = values[i], Symbol = newSymbol(layer, hue(i, values.Count)) });
                layer.Renderer = renderer;
            }
            layer.SetRendererAttributeDisplayName(field.DisplayName);
            return field;
        }

        public static FieldInfo ChangeAttributeForRenderer(GraphicsLayer layer, FieldInfo field)
        {
            if (layer == null || field == null)
                return null;
            if (layer.Renderer is ClassBreaksRenderer)
                return ChangeRenderer(layer, "ClassBreaksRenderer", field);
            if (layer.Renderer is UniqueValueRenderer)
                return ChangeRenderer(layer, "UniqueValueRenderer", field);
            return null;
        }

        public static void ApplyColorRampGradientBrushToRenderer(GraphicsLayer layer, LinearGradientBrush brush)
        {
            if (layer == null || brush == null || brush.GradientStops.Count == 0)
                return;
            var classBreaks = layer.Renderer as ClassBreaksRenderer;
            var uniqueValues = layer.Renderer as UniqueValueRenderer;
            if (classBreaks != null)
            {
                foreach (var info in classBreaks.Classes.Select((c, i) => new { c, i }).ToList())
                    info.c.Symbol = newSymbol(layer, at(brush, info.i, classBreaks.Classes.Count));
            }
            else if (uniqueValues != null)
            {
                foreach (var info in uniqueValues.Infos.Select((c, i) => new { c, i }).ToList())
                    info.c.Symbol = newSymbol(layer, at(brush, info.i, uniqueValues.Infos.Count));
            }
        }

        private static object value(Graphic graphic, string field)
        {
            object v;
            return graphic.Attributes.TryGetValue(field, out v) ? v : null;
        }

        private static double? number(Graphic graphic, string field)
        {
            object v = value(graphic, field);
            double d;
            return v != null && double.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
        }

        private static Symbol newSymbol(GraphicsLayer layer, Color color)
        {
            switch (layer.GetGeometryType())
            {
                case GeometryType.Polyline:
                    return new LineSymbol { Color = new SolidColorBrush(color), Width = 2 };
                case GeometryType.Polygon:
                    return new FillSymbol { Fill = new SolidColorBrush(color), BorderBrush = new SolidColorBrush(Colors.Black) };
                default:
                    return new SimpleMarkerSymbol { Color = new SolidColorBrush(color) };
            }
        }

        private static Color hue(int index, int count)
        {
            double h = 360.0 * index / Math.Max(1, count);
            double x = 1 - Math.Abs(h / 60 % 2 - 1);
            double r = 0, g = 0, b = 0;
            if (h < 60) { r = 1; g = x; } else if (h < 120) { r = x; g = 1; } else if (h < 180) { g = 1; b = x; }
            else if (h < 240) { g = x; b = 1; } else if (h < 300) { r = x; b = 1; } else { r = 1; b = x; }
            return Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        private static Color at(LinearGradientBrush brush, int index, int count)
        {
            double offset = count <= 1 ? 0 : (double)index / (count - 1);
            List<GradientStop> stops = brush.GradientStops.OrderBy(s => s.Offset).ToList();
            GradientStop before = stops.LastOrDefault(s => s.Offset <= offset) ?? stops.First();
            GradientStop after = stops.FirstOrDefault(s => s.Offset >= offset) ?? stops.Last();
            if (after.Offset == before.Offset)
                return before.Color;
            double t = (offset - before.Offset) / (after.Offset - before.Offset);
            return Color.FromArgb(
                (byte)(before.Color.A + (after.Color.A - before.Color.A) * t),
                (byte)(before.Color.R + (after.Color.R - before.Color.R) * t),
                (byte)(before.Color.G + (after.Color.G - before.Color.G) * t),
                (byte)(before.Color.B + (after.Color.B - before.Color.B) * t));
        }
    }
}
