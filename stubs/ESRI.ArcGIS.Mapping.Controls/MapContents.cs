// Stand-in for the mapping framework's map contents panel (the layer list): the command that starts renaming the
// selected layer, as the panel hands it out.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Windows.Input;

    public class MapContents
    {
        public ICommand EnableRenameSelectedLayerCommand { get; set; }
    }
}
