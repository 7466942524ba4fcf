// Stand-in for the mapping client API's map control. A map control is a renderer and is not rebuilt: this one keeps
// its layers (the XAML content of a map document) and its spatial reference, and draws nothing.
namespace ESRI.ArcGIS.Client
{
    using System.Windows.Controls;
    using System.Windows.Markup;
    using ESRI.ArcGIS.Client.Geometry;

    [ContentProperty("Layers")]
    public class Map : Control
    {
        private readonly LayerCollection layers = new LayerCollection();

        public LayerCollection Layers
        {
            get { return layers; }
        }

        public SpatialReference SpatialReference { get; set; }
    }
}
