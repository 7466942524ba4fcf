/*
 * Shows a symbol picker for the selected graphics layer and sends the chosen symbol to the map web
 * part as JSON. On navigation it sizes the picker from InitParams and asks the web part for its
 * site URLs and SharePoint version. From these it builds a symbol provider and sets the SharePoint
 * URL and image resolution settings, then binds the layer. It registers itself with the browser as
 * "SymbolSelector" so script can call Refresh after the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Collections;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Client;
using System.Windows.Markup;
using ESRI.ArcGIS.Client.Symbols;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// Symbol selector configuration page.
    /// </summary>
    [ScriptableType]
    public partial class SymbolSelector : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolSelector"/> class.
        /// </summary>
        public SymbolSelector()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Invoked when the Page is navigated to.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            System.Collections.Generic.IDictionary<string, string> urlParams = Application.Current.Host.InitParams;
            double width, height;
            // Sizes are parsed with the invariant culture, so "320.5" means 320.5 under any
            // browser locale; a missing or unparsable value leaves the control's own size.
            if (urlParams.ContainsKey("PageWidth") && double.TryParse(urlParams["PageWidth"], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out width))
            {
                this.SymbolSelectorControl.Width=width;
            }
            if (urlParams.ContainsKey("PageHeight") && double.TryParse(urlParams["PageHeight"], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out height))
            {
                this.SymbolSelectorControl.Height = height;
            }
            // Each of these is null when the map web part cannot be found or does not return a
            // string.
            string rootSiteUrl = WebPartComponentHelper.InvokeFunctionOnMapWebPart("_getRootSiteUrl") as string;
            string siteUrl = WebPartComponentHelper.InvokeFunctionOnMapWebPart("_getSiteUrl") as string;
            string webApplicationUrl = WebPartComponentHelper.InvokeFunctionOnMapWebPart("_getWebApplicationUrl") as string;
            string sharePointServerVersion = WebPartComponentHelper.InvokeFunctionOnMapWebPart("_getSharePointServerVersion") as string;
            this.SymbolSelectorControl.SymbolConfigProvider = new Core.SharePointSymbolConfigProvider(rootSiteUrl, siteUrl, webApplicationUrl, sharePointServerVersion, this.Dispatcher);
            // Category names are localized by looking up the display name with spaces turned into
            // underscores, so "Basic Shapes" is looked up as "Basic_Shapes"; when no string is
            // found the original name stays.
            this.SymbolSelectorControl.SymbolConfigProvider.GetSymbolCategoriesCompleted += (o, args) =>
            {
                foreach (SymbolResourceDictionaryEntry entry in args.SymbolResourceDictionaries)
                {
                    string localizedName = Controls.StringResourcesManager.Instance.Get(entry.DisplayName.Replace(" ", "_"));
                    if (!string.IsNullOrEmpty(localizedName))
                    {
                        entry.DisplayName = localizedName;
                    }
                }
            };
            // The web application and site URLs and the image URL resolver are set before the
            // layer is bound and its default symbol assigned.
            SharepointUtils.SetCurrentWebAppUrl(webApplicationUrl);
            SharepointUtils.SetCurrentSiteUrl(siteUrl);
            ImageUrlResolver.RegisterImageUrlResolver(new SharePointImageUrlResolver());
            this.bindUIToLayer();
            HtmlPage.RegisterScriptableObject("SymbolSelector", this);
        }
        /// <summary>
        /// Binds UI to current selected layer.
        /// </summary>
        private void bindUIToLayer()
        {
            Layer layer = WebPartComponentHelper.GetCurrentSelectedLayer();
            if (layer != null)
            {
                // Only graphics layers can be given a symbol here; the picker gets the layer's
                // geometry type and its default symbol as the starting choice.
                GraphicsLayer graphicLayer = layer as GraphicsLayer;
                if (graphicLayer != null)
                {
                    this.SymbolSelectorControl.GeometryType = graphicLayer.GetGeometryType();
                    this.SymbolSelectorControl.Symbol = SymbolUtils.GetDefaultSymbol(graphicLayer);
                    this.SymbolSelectorControl.Visibility = Visibility.Visible;
                }
                else
                {
                    // Any other layer type, or no selected layer, hides the picker entirely.
                    this.SymbolSelectorControl.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.SymbolSelectorControl.Visibility = Visibility.Collapsed;
            }
        }

        private void SymbolSelectorControl_SymbolSelected(object sender, ESRI.ArcGIS.Mapping.Controls.SymbolSelectedEventArgs e)
        {
            // The chosen symbol is serialized to one JSON string and passed as the Symbol
            // command's only argument.
            string symbolsJsonStrings = SymbolJsonHelper.SymbolToJsonString(e.Symbol);
            WebPartComponentHelper.InvokeRibbonCommandOnMapWebPart("ESRI.ArcGIS.Mapping.SharePoint.MapWebPart.Commands.Symbol", symbolsJsonStrings);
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
