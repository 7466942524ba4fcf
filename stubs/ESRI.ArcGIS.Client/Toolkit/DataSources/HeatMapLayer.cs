// Stand-in for the mapping client toolkit: a heat map layer, drawn with a colour gradient and an intensity (drawing is
// the renderer's part, not rebuilt). (The gradient is kept in an untyped field so that the type loads where WPF does
// not run.)
namespace ESRI.ArcGIS.Client.Toolkit.DataSources
{
    using System.Windows.Media;

    public class HeatMapLayer : HeatMapLayerBase
    {
        private object gradient;
        private double intensity = 10;

        public GradientStopCollection Gradient
        {
            get { return gradient as GradientStopCollection; }
            set
            {
                gradient = value;
                OnLayerChanged();
            }
        }

        public double Intensity
        {
            get { return intensity; }
            set
            {
                intensity = value;
                OnLayerChanged();
            }
        }
    }
}
