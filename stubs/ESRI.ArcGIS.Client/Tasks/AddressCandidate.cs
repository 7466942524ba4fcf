// Stand-in for the mapping client API: one match of a geocoding request.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client.Geometry;

    /// <summary>
    /// Holds a geocoding match's address, point, score and attributes as given.
    /// </summary>
    public class AddressCandidate
    {
        public AddressCandidate(string address, MapPoint location, int score, IDictionary<string, object> attributes)
        {
            Address = address;
            Location = location;
            Score = score;
            Attributes = attributes;
        }

        public string Address { get; private set; }

        public MapPoint Location { get; private set; }

        public int Score { get; private set; }

        public IDictionary<string, object> Attributes { get; private set; }
    }
}
