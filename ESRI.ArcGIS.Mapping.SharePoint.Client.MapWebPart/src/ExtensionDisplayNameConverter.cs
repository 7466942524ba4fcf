using System;
using System.Windows.Data;
using ESRI.ArcGIS.Client.Extensibility;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    /// <summary>
    /// The converter for displaying extension names
    /// </summary>
    public class ExtensionDisplayNameConverter : IValueConverter
    {
        /// <summary>
        /// Converts type name to type display name suitable for displaying in UI
        /// </summary>
        /// <param name="value">value of type name</param>
        /// <param name="targetType">target type name</param>
        /// <param name="parameter">optinal converter parameter</param>
        /// <param name="culture">cultire</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Type type = (value as Type);

            if (type == null)
            {
                return type;
            }
            
            var attributes = type.GetCustomAttributes(typeof(DisplayNameAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                var dna = attributes[0] as DisplayNameAttribute;

                if (dna != null && !string.IsNullOrEmpty(dna.Name))
                {
                    return dna.Name;
                }
            }

            return type.Name;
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
            throw new NotImplementedException();
        }
    }
}
