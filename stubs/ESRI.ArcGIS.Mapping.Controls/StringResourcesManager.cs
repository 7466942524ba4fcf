// Stand-in for the mapping framework: its own localized strings (Resources/Strings of this assembly), shared through Instance.
namespace ESRI.ArcGIS.Mapping.Controls
{
    using System.Reflection;
    using ESRI.ArcGIS.Mapping.Core;

    public class StringResourcesManager : StringResourcesManagerBase
    {
        private static readonly StringResourcesManager instance = new StringResourcesManager();

        public static StringResourcesManager Instance
        {
            get { return instance; }
        }

        public override Assembly Assembly
        {
            get { return typeof(StringResourcesManager).Assembly; }
        }

        public override string ResourceFileName
        {
            get { return "ESRI.ArcGIS.Mapping.Controls.Resources.Strings"; }
        }
    }
}
