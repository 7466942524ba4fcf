/*
 * Declares the string settings a map web part exposes, covering map configuration, proxy URL,
 * connections, basemap URL, ribbon, extensions, startup options, tools and print. Each setting
 * except ProxyUrl has a twin property of the same name with a _User suffix. Every member is a
 * plain read-write string, so any parsing or format rules live with the implementer.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    public interface IMapWebPart
    {
        string MapConfiguration { get; set; }

        string ProxyUrl { get; set; }

        string Connections { get; set; }

        string CustomBaseMapUrl { get; set; }

        string RibbonConfiguration { get; set; }

        string RibbonXml { get; set; }

        string ExtensionBehaviors { get; set; }

        string MapWebPartStartupOptions { get; set; }

        string CustomExtensions { get; set; }

        string ToolsConfiguration { get; set; }

        string PrintConfiguration { get; set; }

        /// <summary>
        /// The _User twins start here, one for each setting above except ProxyUrl.
        /// </summary>
        string MapConfiguration_User { get; set; }

        string Connections_User { get; set; }

        string CustomBaseMapUrl_User { get; set; }

        string RibbonConfiguration_User { get; set; }

        string RibbonXml_User { get; set; }

        string ExtensionBehaviors_User { get; set; }

        string MapWebPartStartupOptions_User { get; set; }

        string CustomExtensions_User { get; set; }

        string ToolsConfiguration_User { get; set; }

        string PrintConfiguration_User { get; set; }
    }
}
