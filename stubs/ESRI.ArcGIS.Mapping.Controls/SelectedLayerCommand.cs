// Stand-in for the mapping framework: what its layer commands share: they run on the layer selected in the view, so
// they can run only while one is selected (ViewActionCommand).
namespace ESRI.ArcGIS.Mapping.Controls
{
    public abstract class SelectedLayerCommand : ViewActionCommand
    {
        public override bool CanExecute(object parameter)
        {
            return View.Instance != null && View.Instance.SelectedLayer != null;
        }
    }
}
