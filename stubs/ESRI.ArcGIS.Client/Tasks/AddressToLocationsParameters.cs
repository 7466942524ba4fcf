// Stand-in for the mapping client API: the address fields and output reference of a geocoding request.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client.Geometry;

    public class AddressToLocationsParameters
    {
        public Dictionary<string, string> Address { get; } = new Dictionary<string, string>();

        public SpatialReference OutSpatialReference { get; set; }
    }
}
