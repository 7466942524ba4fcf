// Stand-in for the mapping framework's check whether the selected layer can show pop-ups. A layer can when one is selected and it is a graphics layer.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Input;

    public class CheckIfLayerSupportsPopUpsCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return View.Instance != null && View.Instance.SelectedLayer is ESRI.ArcGIS.Client.GraphicsLayer;
        }

        public void Execute(object parameter)
        {

        }
    }
}
