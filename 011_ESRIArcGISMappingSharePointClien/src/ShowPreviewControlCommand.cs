/*
 * Ribbon command "Show Theme Preview": shows a window with a swatch for each colour of the map
 * view's current theme, in the order the ribbon's colour pickers list them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class ShowPreviewControlCommand : System.Windows.Input.ICommand
    {
        #region ICommand
        public bool CanExecute(object parameter)
        {
            return View.Instance != null;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (View.Instance == null)
            {
                return;
            }
            StackPanel preview = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) };
            foreach (Color color in RibbonCommandHelper.ConvertThemeSetToCollectionOfColors(View.Instance.ThemeColorSet))
            {
                preview.Children.Add(new Rectangle { Width = 24, Height = 24, Margin = new Thickness(2), Fill = new SolidColorBrush(color), Stroke = new SolidColorBrush(Colors.Gray) });
            }
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Strings.Appearance, preview, false, null, null, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
        }
        #endregion
    }
}
