/*
 * Names the kinds of location data a column can hold; each EnumMember value is the text a data
 * contract serializer writes.
 */
using System.Linq;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.PlaceNameLookup {
  public enum LocationType {
    [EnumMember(Value = "none")]None,
    [EnumMember(Value = "coordinates")]Coordinates, 
    [EnumMember(Value = "address")]Address,
    [EnumMember(Value = "lookup")]Lookup,
    [EnumMember(Value = "mixOfDataTypes")]MixOfDataTypes
  }
}
