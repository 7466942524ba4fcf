// Stand-in for the mapping framework's map contents panel (the layer list): the command that starts renaming the
// selected layer, as the panel hands it out. Renaming shows the layer's name in a text box (in a window of the
// running application); Enter gives the layer the name typed, Escape leaves it.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Extensibility;

    public class MapContents
    {
        public MapContents()
        {
            EnableRenameSelectedLayerCommand = new RenameSelectedLayerCommand();
        }

        public ICommand EnableRenameSelectedLayerCommand { get; set; }

        private class RenameSelectedLayerCommand : SelectedLayerCommand
        {
            public override void Execute(object parameter)
            {
                if (!CanExecute(parameter))
                    return;
                Layer layer = View.Instance.SelectedLayer;
                var nameBox = new TextBox { Text = MapApplication.GetLayerName(layer) ?? layer.ID, MinWidth = 200 };
                nameBox.KeyDown += (o, e) =>
                {
                    if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(nameBox.Text))
                        MapApplication.SetLayerName(layer, nameBox.Text.Trim());
                    if (e.Key == Key.Enter || e.Key == Key.Escape)
                        MapApplication.Current.HideWindow(nameBox);
                };
                MapApplication.Current.ShowWindow(StringResourcesManager.Instance.Get("RenameLayer"), nameBox, true);
                nameBox.Focus();
            }
        }
    }
}
