/*
 * Shows a swatch for each linear gradient brush of the colour ramp document for the layer selected
 * in the map web part, and sends the chosen brush to the map web part as the XAML of a
 * ContentControl holding it. A heat map's ramps come from the heat map document, a renderer's
 * from the default one; both are read from the root site's configuration files library. A
 * document that cannot be read or parsed shows why in place of the swatches. The page registers
 * itself with the browser as "ColorRamp" so script can call Refresh after the selection changes.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Xml.Linq;
using ESRI.ArcGIS.Client.Toolkit.DataSources;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// Colour ramp configuration page
    /// </summary>
    [ScriptableType]
    public partial class ColorRamp : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorRamp"/> class.
        /// </summary>
        public ColorRamp()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Invoked when the Page is navigated to.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.bindUIToLayer();
            HtmlPage.RegisterScriptableObject("ColorRamp", this);
        }

        /// <summary>
        /// Downloads the colour ramp document for the current selected layer; the swatches are
        /// shown when it arrives.
        /// </summary>
        private void bindUIToLayer()
        {
            string documentName = WebPartComponentHelper.GetCurrentSelectedLayer() is HeatMapLayer
                ? ListConstants.HEAT_MAP_GRADIENT_BRUSHES_DOCUMENT_NAME
                : ListConstants.DEFAULT_LINEAR_GRADIENT_BRUSHES_DOCUMENT_NAME;
            string rootSiteUrl = WebPartComponentHelper.InvokeFunctionOnMapWebPart("_getRootSiteUrl") as string;
            WebClient webClient = new WebClient();
            webClient.DownloadStringCompleted += (s, e) => this.showSwatches(documentName, e);
            webClient.DownloadStringAsync(new Uri(string.Format("{0}/{1}/{2}", rootSiteUrl.TrimEnd('/'), ListConstants.ConfigurationFilesSharedDocumentLibrary, documentName), UriKind.Absolute));
        }

        private void showSwatches(string documentName, DownloadStringCompletedEventArgs e)
        {
            this.Swatches.Children.Clear();
            this.ErrorText.Visibility = Visibility.Collapsed;
            try
            {
                if (e.Error != null)
                {
                    throw e.Error;
                }
                XNamespace presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
                foreach (XElement brush in XDocument.Parse(e.Result).Root.Elements(presentation + "LinearGradientBrush"))
                {
                    // The brush leaves the dictionary without its key, which a ContentControl's
                    // content may not carry.
                    brush.Attributes().Where(a => a.Name.LocalName == "Key").Remove();
                    string xaml = new XElement(presentation + "ContentControl", brush).ToString(SaveOptions.DisableFormatting);
                    Button swatch = new Button
                    {
                        Content = new Rectangle { Width = 150, Height = 16, Fill = ((ContentControl)XamlReader.Load(xaml)).Content as Brush },
                        Tag = xaml
                    };
                    swatch.Click += this.swatch_Click;
                    this.Swatches.Children.Add(swatch);
                }
            }
            catch (Exception ex)
            {
                this.Swatches.Children.Clear();
                this.ErrorText.Text = string.Format(new Core.StringResourcesManager().Get("ExceptionFailedToRetrieveGradientBrushes"), documentName, ex.Message);
                this.ErrorText.Visibility = Visibility.Visible;
            }
        }

        private void swatch_Click(object sender, RoutedEventArgs e)
        {
            WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.ApplyGradientBrush", (string)((Button)sender).Tag);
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
