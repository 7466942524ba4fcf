/*
 * Wraps one geocoding result in a serializable form holding address text, map point, score and
 * attribute dictionary. It is built either from separate values or by copying the four properties
 * of an ArcGIS AddressCandidate.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// Wire names are set in lower case ("address", "attributes", "location", "score"), so renaming
    /// a property leaves the serialized form unchanged; EmitDefaultValue = true writes null and
    /// zero values as well.
    /// </summary>
    [DataContract]
    public class AddressCandidateExtension
    {
        public AddressCandidateExtension(string address, MapPoint location, int score, Dictionary<string, object> attributes)
        {
            Address = address;
            Location = location;
            Score = score;
            Attributes = attributes;
        }

        public AddressCandidateExtension(AddressCandidate candidate)
        {
            if (candidate == null)
            {
                // A null candidate yields an object whose Address, Location and Attributes stay
                // null and whose Score is 0, instead of an exception.
                return;
            }

            Address = candidate.Address;
            Location = candidate.Location;
            Score = candidate.Score;
            Attributes = candidate.Attributes;
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        [DataMember(Name = "address", EmitDefaultValue = true)]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        [DataMember(Name = "attributes", EmitDefaultValue = true)]
        public IDictionary<string, object> Attributes { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [DataMember(Name = "location", EmitDefaultValue = true)]
        public MapPoint Location { get; set; }

        /// <summary>
        /// Gets or sets the score.
        /// </summary>
        [DataMember(Name = "score", EmitDefaultValue = true)]
        public int Score { get; set; }
    }
}
