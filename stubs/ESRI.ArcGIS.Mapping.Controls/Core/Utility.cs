// Stand-in for the mapping framework's general helpers: the values of an enumeration, in declaration order.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class Utility
    {
        public static List<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        /// <summary>
        /// Lays the element out right to left when the current UI culture is written that way.
        /// </summary>
        public static void SetRTL(System.Windows.FrameworkElement element)
        {
            element.FlowDirection = System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft
                ? System.Windows.FlowDirection.RightToLeft
                : System.Windows.FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Encodes the text for a URL query or form body.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
