/*
 * Distance units for data-contract serialization, with each integer value set explicitly.
 */
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract()]
    public enum DistanceUnit
    {
        [EnumMember()]
        Meters=0,

        /// <summary>
        /// Feet is 3 even though it is listed second.
        /// </summary>
        [EnumMember()]
        Feet=3,

        [EnumMember()]
        Kilometers=1,

        [EnumMember()]
        Miles=2
    }
}
