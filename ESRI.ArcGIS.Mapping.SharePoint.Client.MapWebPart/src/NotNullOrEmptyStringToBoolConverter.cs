using System;
using System.Windows.Data;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    /// <summary>
    /// Value converter for not null or empty strings to bool.
    /// </summary>
    public class NotNullOrEmptyStringToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Handle conversion from the string type to Boolean type.
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">target type the string is being converted to</param>
        /// <param name="parameter">unused additional parameter</param>
        /// <param name="culture">culture to use for conversion</param>
        /// <returns>boolean indicating whether the value is not null or empty</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = value as string;
            return str != null && !string.IsNullOrEmpty(str.Trim());
        }

        /// <summary>
        /// Unused - not implemented.
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">target type the string is being converted to</param>
        /// <param name="parameter">unused additional parameter</param>
        /// <param name="culture">culture to use for conversion</param>
        /// <returns>unused</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException(Strings.ExceptionNotSupported);
        }
    }
}
