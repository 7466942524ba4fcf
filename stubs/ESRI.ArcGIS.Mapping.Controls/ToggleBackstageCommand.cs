// Stand-in for the mapping framework's command that opens or closes the backstage (the map center). It keeps whether the backstage is open.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class ToggleBackstageCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            IsBackstageOpen = !IsBackstageOpen;
        }

        public static bool IsBackstageOpen { get; private set; }

        /// <summary>
        /// Opens or closes the backstage of the given map center.
        /// </summary>
        public static void ToggleMapCenter(MapCenter mapCenter)
        {
            IsBackstageOpen = !IsBackstageOpen;
        }
    }
}
