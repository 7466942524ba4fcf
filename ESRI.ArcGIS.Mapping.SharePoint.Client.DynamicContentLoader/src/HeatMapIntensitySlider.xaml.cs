/*
 * Shows the intensity of the heat map layer selected in the map web part on a slider, over the
 * same range as the ribbon's intensity spinner, and sends each slider change to the map web part.
 * The page registers itself with the browser as "HeatMapIntensitySlider" so script can call
 * Refresh to rebind after the selection changes.
 */
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Navigation;
using ESRI.ArcGIS.Client.Toolkit.DataSources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// Heat map intensity configuration page
    /// </summary>
    [ScriptableType]
    public partial class HeatMapIntensitySlider : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HeatMapIntensitySlider"/> class.
        /// </summary>
        public HeatMapIntensitySlider()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Binds UI to current layer
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.bindUIToLayer();
            HtmlPage.RegisterScriptableObject("HeatMapIntensitySlider", this);
        }

        /// <summary>
        /// Binds UI to current selected layer; a layer that is no heat map leaves the slider as it is.
        /// </summary>
        private void bindUIToLayer()
        {
            HeatMapLayer layer = WebPartComponentHelper.GetCurrentSelectedLayer() as HeatMapLayer;
            if (layer != null)
            {
                this.IntensitySlider.Value = layer.Intensity;
            }
        }

        private void IntensitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The map web part reads the intensity as a double.
            WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ChangeHeatMapIntensity", e.NewValue);
        }

        /// <summary>
        /// Refreshes the UI according to the current selected layer.
        /// </summary>
        [ScriptableMember]
        public void Refresh()
        {
            this.bindUIToLayer();
        }
    }
}
