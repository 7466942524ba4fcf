/*
 * Supplies the base string manager with this assembly and the full Resources.Strings name, the
 * same resource the generated Strings class loads; the map web part looks up its ribbon and base
 * map names here.
 */
using System.Reflection;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class StringResourcesManager : ESRI.ArcGIS.Mapping.Core.StringResourcesManagerBase
    {
        private static StringResourcesManager instance;

        public static StringResourcesManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new StringResourcesManager();
                }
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
                return "ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart.Resources.Strings";
            }
        }
    }
}
