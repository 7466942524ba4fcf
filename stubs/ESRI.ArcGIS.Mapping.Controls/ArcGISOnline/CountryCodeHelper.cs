// Stand-in for the mapping framework: the countries a user can pick for geocoding, one per region the system knows,
// ordered by code.
namespace ESRI.ArcGIS.Mapping.Controls.ArcGISOnline
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public static class CountryCodeHelper
    {
        public static List<CountryCode> GetCountriesList()
        {
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(culture => { try { return new RegionInfo(culture.Name).TwoLetterISORegionName; } catch (System.ArgumentException) { return null; } })
                .Where(code => code != null && code.Length == 2)
                .Distinct()
                .OrderBy(code => code)
                .Select(code => new CountryCode { Code = code })
                .ToList();
        }
    }
}
