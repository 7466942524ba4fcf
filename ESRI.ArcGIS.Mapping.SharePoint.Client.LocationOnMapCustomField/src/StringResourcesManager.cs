/*
 * Supplies the base string manager with this assembly and the full Resources.Strings name, the
 * same resource the generated Strings class loads.
 */
using System.Reflection;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public class StringResourcesManager : ESRI.ArcGIS.Mapping.Core.StringResourcesManagerBase
    {
        public override Assembly Assembly
        {
            get
            {
                return typeof(StringResourcesManager).Assembly;
            }
        }

        public override string ResourceFileName
        {
            get
            {
                return "ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.Resources.Strings";
            }
        }
    }
}
