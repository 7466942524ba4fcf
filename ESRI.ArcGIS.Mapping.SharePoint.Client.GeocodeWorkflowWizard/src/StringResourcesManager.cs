/*
 * Supplies the base string manager with this assembly and the full Resources.Strings name, the
 * same resource the generated Strings class loads; Instance is the one the wizard shares.
 */
using System.Reflection;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    public class StringResourcesManager : ESRI.ArcGIS.Mapping.Core.StringResourcesManagerBase
    {
        private static readonly StringResourcesManager instance = new StringResourcesManager();

        public static StringResourcesManager Instance
        {
            get
            {
                return instance;
            }
        }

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
                return "ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard.Resources.Strings";
            }
        }
    }
}
