// Stand-in for the mapping framework: the culture the application formats and parses numbers with.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Globalization;

    public static class CultureHelper
    {
        public static CultureInfo GetCurrentCulture()
        {
            return CultureInfo.CurrentCulture;
        }
    }
}
