// Stand-in for the mapping client API: the address a reverse geocoding request found for a point (its fields and the
// location it stands at).
namespace ESRI.ArcGIS.Client.Tasks
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client.Geometry;

    public class Address
    {
        public Address(IDictionary<string, object> attributes, MapPoint location)
        {
            Attributes = attributes;
            Location = location;
        }

        public IDictionary<string, object> Attributes { get; private set; }

        public MapPoint Location { get; private set; }
    }
}
