/*
 * Declares paired configuration string properties for an Esri map web part.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    public interface IEsriMapWebPart
    {
        string Configuration { get; set; }

        string Configuration_User { get; set; }
    }
}
