/*
 * Defines an attached double property for a RowDefinition. Each change copies the new value into
 * the row's Height as a fixed pixel GridLength, so a binding can drive a grid row's height.
 */
using System.Windows;
using System.Windows.Controls;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public class RowDefinitionBinder
    {
        public static readonly DependencyProperty RowHeightProperty
    = DependencyProperty.RegisterAttached("RowHeight", typeof(double), typeof(RowDefinitionBinder), new PropertyMetadata(new PropertyChangedCallback(OnRowHeightChanged)));

        public static void SetRowHeight(DependencyObject o, double value)
        {
            o.SetValue(RowHeightProperty, value);
        }

        public static double GetRowHeight(DependencyObject o)
        {
            return (double)o.GetValue(RowHeightProperty);
        }

        /// <summary>
        /// Attaching the property to anything other than a RowDefinition throws
        /// InvalidCastException at the cast.
        /// </summary>
        private static void OnRowHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RowDefinition)d).Height = new GridLength((double)e.NewValue);
            
        }
    }
}
