/*
 * Shared enums and an interface for map-enabled fields: how business-data geometry is encoded,
 * distance units, a contract for location fields, and the SharePoint version.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.SharePoint;
namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public enum BdcGeometryPattern
    {
        LatLng,
        ShapeAsJson,
    }

    /// <summary>
    /// Values are explicit and out of declaration order (Feet = 3), so serialized numbers follow
    /// these values, not member position.
    /// </summary>
    [DataContract]
    public enum DistanceUnit
    {
        [EnumMember]
        Meters = 0,
        [EnumMember]
        Feet = 3,
        [EnumMember]
        Kilometers = 1,
        [EnumMember]
        Miles = 2
    }
    

    public interface ILocationOnMapCustomField
    {
        LocationFieldConfiguration LocationFieldConfiguration { get; set; }
        Guid Id { get; }
        void Update();
    }

    public enum SharepointVersion
    {
        NOT_INSTALLED = 0,
        SP2010 = 2010,
        SP2013 = 2013,
    }    
}
