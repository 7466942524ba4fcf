/*
 * The four kinds of scalar JSON value: string, boolean, number and null.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard {
    public enum JsonValueType {
        String,
        Bool,
        Number,
        Null
    }
}
