// Stand-in for the mapping framework: a country the world geocoder can search in, by its two-letter code.
namespace ESRI.ArcGIS.Mapping.Controls.ArcGISOnline
{
    public class CountryCode
    {
        public string Code { get; set; }
    }
}
