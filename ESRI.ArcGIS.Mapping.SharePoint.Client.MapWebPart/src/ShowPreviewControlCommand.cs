/*
 * Ribbon command "Show Theme Preview": shows a window with a swatch for each colour of the
 * application's colour set that the theme commands change, in the order the ribbon lists them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    /// <summary>
    /// Ribbon command that previews the colour set from the startup options. The options are set
    /// only in the constructor, so whether it can run is fixed for the command's lifetime.
    /// </summary>
    public class ShowPreviewControlCommand : System.Windows.Input.ICommand
    {
        public ShowPreviewControlCommand(MapWebPartStartupOptions mapWebPartStartupOptions)
        {
            this.MapWebPartStartupOptions = mapWebPartStartupOptions;
        }

        private MapWebPartStartupOptions MapWebPartStartupOptions { get; set; }

        #region ICommand
        public bool CanExecute(object parameter)
        {
            // Only a null options object disables the command; a null colour set inside it still
            // allows Execute.
            return MapWebPartStartupOptions != null;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // With no colour set in the options, a new default set is previewed. That new set is
            // not stored back, so previewing never changes the configuration.
            ApplicationColorSet colorSet = MapWebPartStartupOptions.ApplicationColorSet ?? new ApplicationColorSet();
            StackPanel preview = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) };
            // Seven swatches in this fixed order. Each is 24 px wide with a 2 px margin on each
            // side, so 28 px, and the row is 196 px plus the panel's 10 px margin on either side.
            foreach (Color color in new[] { colorSet.BackgroundStartGradientColor, colorSet.BackgroundEndGradientColor, colorSet.AccentColor, colorSet.AccentTextColor, colorSet.BackgroundTextColor, colorSet.SelectionColor, colorSet.SelectionOutlineColor })
            {
                // The gray stroke keeps swatches of light or transparent colours visible against
                // the window.
                preview.Children.Add(new Rectangle { Width = 24, Height = 24, Margin = new Thickness(2), Fill = new SolidColorBrush(color), Stroke = new SolidColorBrush(Colors.Gray) });
            }
            // Each run builds a new panel and opens a new floating window titled with the
            // Appearance string.
            ESRI.ArcGIS.Client.Extensibility.MapApplication.Current.ShowWindow(Strings.Appearance, preview, false, null, null, ESRI.ArcGIS.Client.Extensibility.WindowType.Floating);
        }
        #endregion
    }
}
