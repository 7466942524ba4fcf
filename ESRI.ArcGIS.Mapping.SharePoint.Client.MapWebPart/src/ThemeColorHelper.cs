/*
 * Writes a colour chosen on the ribbon into the matching colour of the application's colour set:
 * the background gradient (dark start, light end), background text, accent, accent text and the
 * selection colours.
 */
using System.Windows.Media;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    internal static class ThemeColorHelper
    {
        internal static void ApplyColorProperty(ApplicationColorSet colorSet, Color color, ThemeColorProperty property)
        {
            if (colorSet == null)
            {
                return;
            }
            switch (property)
            {
                case ThemeColorProperty.Dark1:
                    colorSet.BackgroundStartGradientColor = color;
                    break;
                case ThemeColorProperty.Light1:
                    colorSet.BackgroundEndGradientColor = color;
                    break;
                case ThemeColorProperty.Light2:
                    colorSet.BackgroundTextColor = color;
                    break;
                case ThemeColorProperty.Accent:
                    colorSet.AccentColor = color;
                    break;
                case ThemeColorProperty.AccentText:
                    colorSet.AccentTextColor = color;
                    break;
                case ThemeColorProperty.SelectionColor:
                    colorSet.SelectionColor = color;
                    break;
                case ThemeColorProperty.SelectionColorOutline:
                    colorSet.SelectionOutlineColor = color;
                    break;
            }
        }
    }
}
