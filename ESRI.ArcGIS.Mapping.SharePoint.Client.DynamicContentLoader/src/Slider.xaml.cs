/*
 * Shows the selected layer's opacity on a slider and sends each slider change to the map web part,
 * using a command id taken from the plug-in's InitParams. The page registers itself with the
 * browser as "Slider" so script can call Refresh to rebind after the selection changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.SharePoint;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// Slider configuration page
    /// </summary>
    [ScriptableType]
    public partial class Slider : Page
    {
        /// <summary>
        /// The ribbon command that receives slider values. It stays null when InitParams has no
        /// CallbackCommandId, and the slider then only displays the opacity.
        /// </summary>
        string callbackCommandId;
        /// <summary>
        /// Initializes a new instance of the <see cref="Slider"/> class.
        /// </summary>
        public Slider()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Binds UI to current layer
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            System.Collections.Generic.IDictionary<string, string> urlParams = Application.Current.Host.InitParams;
            if (urlParams.ContainsKey("CallbackCommandId"))
            {
                callbackCommandId = urlParams["CallbackCommandId"];
            }
            // The command id is read before binding, so the ValueChanged raised when the layer's
            // opacity differs from the slider's current value is already sent back.
            this.bindUIToLayer();
            HtmlPage.RegisterScriptableObject("Slider", this);
        }

        /// <summary>
        /// Binds UI to current selected layer
        /// </summary>
        private void bindUIToLayer()
        {
            Layer layer = WebPartComponentHelper.GetCurrentSelectedLayer();
            if (layer != null)
            {
                this.TransparencySlider.Value = layer.Opacity;
            }
        }

        private void TransparencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (string.IsNullOrEmpty(callbackCommandId))
            {
                return;
            }
            // The value sent is on the same scale as Layer.Opacity, because binding copies the
            // opacity straight into the slider.
            WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart(callbackCommandId, this.TransparencySlider.Value);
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
