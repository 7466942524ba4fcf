/*
 * Converts a boolean binding value into a pixel width; the conversion runs only from flag to
 * width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// Returns 304 when the bound value is true, 150 less than the designed width of 454.
    /// Otherwise returns 454.
    /// </summary>
    public class PopupFieldsWidthConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast directly, so the binding must supply a bool.
            bool isMeasureSettingsPanelVisible = (bool)value;
            return isMeasureSettingsPanelVisible ? 304 : 454;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning null means no value flows back from the width to the source.
            return null;
        }
        #endregion
    }
}
