// Stand-in for the mapping framework's map center (the backstage where maps are browsed and opened). A renderer:
// it keeps the loading indicator and raises MapSelectedForOpening; OpenMap records the map it was asked to open.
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

        public string OpenedMapId { get; private set; }

        public event EventHandler<MapEventArgs> MapSelectedForOpening;

        public void OpenMap(MapEventArgs e)
        {
            OpenedMapId = e == null ? null : e.Id;
        }

        public void SelectMapForOpening(string id)
        {
            EventHandler<MapEventArgs> handler = MapSelectedForOpening;
            if (handler != null)
                handler(this, new MapEventArgs { Id = id });
        }

        public class MapEventArgs : EventArgs
        {
            public string Id { get; set; }
        }
    }
}
