/*
 * Connects these pages to the map web part through browser script. A window function names the
 * current map web part's component id, SharePoint's ribbon page manager resolves that id to a
 * script object, and named functions are invoked on that object. A ribbon command is a call to its
 * handleCommand function. Every missing link in that chain returns null instead of throwing, so
 * callers get null when no web part is reachable. The selected layer arrives as XAML and is
 * rebuilt here with its proxy URL and editable flag filled in.
 */
using System.Windows.Browser;
using System.Windows.Markup;
using System.Windows.Controls;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.Core;
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.DynamicContentLoader
{
    /// <summary>
    /// Provides functions to help communicate with <see cref="ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointMapWebPart"/>.
    /// </summary>
    internal class WebPartComponentHelper
    {
        /// <summary>
        /// Calls <paramref name="commandId"/> on the 
        /// <see cref="ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointMapWebPart"/>.
        /// The <paramref name="commandId"/> maps a <see cref="RibbonCommand"/>.
        /// </summary>
        /// <param name="commandId">The command id of corresponds <see cref="RibbonCommand"/>.</param>
        /// <param name="properties">Properties to pass to the <see cref="RibbonCommand"/>.</param>
        public static object InvokeRibbonCommandOnMapWebPart(string commandId, params object[] properties)
        {
            // C# packs the id and the properties array into a two-element argument list, so the
            // script function receives the command id first and the whole array as its second
            // argument.
            return InvokeFunctionOnMapWebPart("handleCommand", commandId, properties);
        }
        /// <summary>
        /// Invokes a function on the <see cref="ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointMapWebPart"/>.
        /// </summary>
        /// <param name="functionName">The name of the function to invoke.</param>
        /// <param name="properties">Parameters for the function.</param>
        public static object InvokeFunctionOnMapWebPart(string functionName, params object[] properties)
        {
            ScriptObject mapWebPartScriptObject = getCurrentMapWebPartScriptOject();
            if (mapWebPartScriptObject == null)
            {
                return null;
            }
            // Returns whatever the script function returns, as converted by the browser bridge.
            return mapWebPartScriptObject.Invoke(functionName, properties);
        }
        /// <summary>
        /// Gets current selected <see cref="ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointMapWebPart"/>'s ScriptObject.
        /// </summary>
        private static ScriptObject getCurrentMapWebPartScriptOject()
        {
            // The window function is called on every request, so each call goes to whichever map
            // web part is current at that moment.
            string webPartComponenentId = (HtmlPage.Window as ScriptObject).Invoke("esri_arcgis_mapping_sharepoint_webpart_getCurrentMapWebPart") as string;
            return getMapWebPartScriptOject(webPartComponenentId);
        }
        /// <summary>
        /// Gets current selected <see cref="ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointMapWebPart"/>'s <see cref="ScriptObject"/> by <paramref name="webPartComponenentId"/>.
        /// </summary>
        /// <param name="webPartComponenentId">The web part component id of <see cref="ESRI.ArcGIS.Mapping.SharePoint.Client.Core.SharePointMapWebPart"/>.</param>
        private static ScriptObject getMapWebPartScriptOject(string webPartComponenentId)
        {
            if (string.IsNullOrEmpty(webPartComponenentId))
            {
                return null;
            }
            // Walks SP.Ribbon.PageManager.get_instance() and stops with null at the first step
            // that is absent, as on a page without the SharePoint ribbon scripts.
            ScriptObject SP = ((HtmlPage.Window) as ScriptObject).GetProperty("SP") as ScriptObject;
            if (SP == null)
            {
                return null;
            }
            ScriptObject Ribbon = SP.GetProperty("Ribbon") as ScriptObject;
            if (Ribbon == null)
            {
                return null;
            }
            ScriptObject pageManager = Ribbon.GetProperty("PageManager") as ScriptObject;
            if (pageManager == null)
            {
                return null;
            }
            ScriptObject pageManagerInstance = pageManager.Invoke("get_instance") as ScriptObject;
            if (pageManagerInstance == null)
            {
                return null;
            }
            ScriptObject mapWebPart = pageManagerInstance.Invoke("getPageComponentById", webPartComponenentId) as ScriptObject;
            return mapWebPart;
        }
        /// <summary>
        /// Gets current selected layer
        /// </summary>
        public static Layer GetCurrentSelectedLayer()
        {
            Layer layer = null;

            object layerStr = InvokeFunctionOnMapWebPart("_getSelectedLayerProperties");
            string serializedLayer = layerStr as string;
            if (!string.IsNullOrEmpty(serializedLayer))
            {
                // The web part sends the layer wrapped as the Content of a ContentControl; any
                // other root, or content that is not a Layer, yields no layer.
                ContentControl contentControl = XamlReader.Load(serializedLayer) as ContentControl;
                if (contentControl != null)
                {
                    layer = contentControl.Content as Layer;
                    if (layer != null && layer.GetUsesProxy())
                    {
                        // An existing proxy URL is kept; only a layer flagged to use a proxy but
                        // lacking one gets the web part's proxy URL.
                        if (string.IsNullOrEmpty(ProxyUrlHelper.GetProxyUrl(layer)))
                        {
                            ProxyUrlHelper.SetProxyUrl(layer, GetProxyUrl());
                        }
                    }
                }
            }
            layerStr = InvokeFunctionOnMapWebPart("_getIsLayerEditable");
            string isLayerEditable = layerStr as string;
            // The editable flag is applied only when there is a layer and a string that
            // bool.TryParse accepts, such as "true" or "False"; anything else leaves the property
            // as it was deserialized.
            if (layer != null && !string.IsNullOrEmpty(isLayerEditable))
            {
                bool isEditable;
                if (bool.TryParse(isLayerEditable, out isEditable))
                {
                    layer.SetValue(LayerProperties.IsEditableProperty, isEditable);
                }
            }
            return layer;
        }
        /// <summary>
        /// Gets the ProxyUrl location.
        /// </summary>
        public static string GetProxyUrl()
        {
            return InvokeFunctionOnMapWebPart("_getProxyUrl") as string;
        }
    }
}
