/*
 * Wraps a geocoded address match as a data contract with address text, map point, score and
 * attributes, so it can be serialized under lower-case member names. It can be built from separate
 * values or copied from a geocoding task's candidate.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// AddressCandidate
    /// </summary>
    [DataContract]
    public class AddressCandidateExtension
    {
        /// <summary>
        /// AddressCandidate
        /// </summary>
        public AddressCandidateExtension(string address, MapPoint location, int score, Dictionary<string, object> attributes)
        {
            this.Address = address;
            this.Location = location;
            this.Score = score;
            // The caller's dictionary is stored by reference, so later changes made through that
            // dictionary show up in this object.
            this.Attributes = attributes;
        }
        /// <summary>
        /// Initializes a new instance of candidate.
        /// </summary>
        /// <param name="candidate">A geocoded address candidate.</param>
        public AddressCandidateExtension(AddressCandidate candidate)
        {
            // A null candidate leaves every property at its default: Address, Location and
            // Attributes null and Score 0.
            if (null == candidate)
                return;

            this.Address = candidate.Address;
            this.Location = candidate.Location;
            this.Score = candidate.Score;
            this.Attributes = candidate.Attributes;
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        [DataMember(Name = "address")]
        public string Address { get; set; }
        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        [DataMember(Name = "attributes")]
        public IDictionary<string, object> Attributes { get; set; }
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [DataMember(Name = "location")]
        public MapPoint Location { get; set; }
        /// <summary>
        /// Gets or sets the score.
        /// </summary>
        [DataMember(Name = "score")]
        public int Score { get; set; }
    }
}
