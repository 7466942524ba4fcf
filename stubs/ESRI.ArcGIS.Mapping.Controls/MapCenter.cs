// Stand-in for the mapping framework's map center (the backstage where maps are browsed and opened). A renderer:
// it keeps the loading indicator; browsing raises MapSelectedForOpening and OpenMap opens the map in the view.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class MapCenter : Control
    {
        public MapCenter()
        {
            LoadingMapIndicator = new ContentControl { Visibility = Visibility.Collapsed };
        }

        public FrameworkElement LoadingMapIndicator { get; set; }

        public event EventHandler<MapEventArgs> MapSelectedForOpening;

        public void OpenMap(MapEventArgs e)
        {
        }

        public class MapEventArgs : EventArgs
        {
            public string Id { get; set; }
        }
    }
}
