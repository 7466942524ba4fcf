/*
 * Helpers of the map web part: parses the colours the ribbon hands in as hex text, and tells the
 * ribbon whether the selected layer can be moved or its default symbol recoloured or re-outlined.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Symbols;
using ESRI.ArcGIS.Client.WebMap;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    internal static class Utils
    {
        /// <summary>
        /// Parses "#RRGGBB" or "#AARRGGBB" (the '#' may be left out); six digits give an opaque colour.
        /// </summary>
        internal static Color FromHex(string hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException("hex");
            }
            string digits = hex.Trim().TrimStart('#');
            if (digits.Length == 6)
            {
                digits = "FF" + digits;
            }
            if (digits.Length != 8)
            {
                throw new FormatException(hex);
            }
            return Color.FromArgb(
                byte.Parse(digits.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                byte.Parse(digits.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                byte.Parse(digits.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                byte.Parse(digits.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A layer moves up (drawn above the next layer: Bring Forward, which runs the framework's
        /// MoveLayerDownCommand, down its collection-ordered layer list) or down (below the previous
        /// one: Send Backward, MoveLayerUpCommand); base map layers stay where they are and nothing
        /// moves beneath them.
        /// </summary>
        internal static void LayerMoveUpDownEnabled(Layer layer, LayerCollection layers, out bool canMoveUp, out bool canMoveDown)
        {
            canMoveUp = false;
            canMoveDown = false;
            if (layer == null || layers == null)
            {
                return;
            }
            int index = layers.IndexOf(layer);
            if (index < 0 || isBaseMap(layer))
            {
                return;
            }
            canMoveUp = index < layers.Count - 1;
            canMoveDown = index > 0 && !isBaseMap(layers[index - 1]);
        }

        /// <summary>
        /// Tells whether the symbol of the layer's simple renderer has an outline and a fill whose colour can be changed.
        /// </summary>
        internal static void DoesDefaultSymbolForLayerSupportColorChange(GraphicsLayer graphicsLayer, out bool hasOutline, out bool hasFill)
        {
            Symbol symbol = getDefaultSymbol(graphicsLayer);
            hasFill = symbol is FillSymbol || symbol is SimpleMarkerSymbol;
            hasOutline = symbol is FillSymbol || symbol is LineSymbol;
        }

        /// <summary>
        /// Tells whether the symbol of the layer's simple renderer has a border whose width can be changed.
        /// </summary>
        internal static bool DefaultSymbolForLayerSupportsBorderWidthChange(GraphicsLayer graphicsLayer)
        {
            Symbol symbol = getDefaultSymbol(graphicsLayer);
            return symbol is FillSymbol || symbol is LineSymbol;
        }

        private static Symbol getDefaultSymbol(GraphicsLayer graphicsLayer)
        {
            SimpleRenderer renderer = graphicsLayer != null ? graphicsLayer.Renderer as SimpleRenderer : null;
            return renderer != null ? renderer.Symbol : null;
        }

        private static bool isBaseMap(Layer layer)
        {
            object value = layer.GetValue(Document.IsBaseMapProperty);
            return value is bool && (bool)value;
        }
    }
}
