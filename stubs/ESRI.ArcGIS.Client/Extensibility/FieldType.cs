// Stand-in for the mapping client API's field kinds, as a layer's field list names them.
namespace ESRI.ArcGIS.Client.Extensibility
{
    public enum FieldType
    {
        Unknown,
        Text,
        Integer,
        Double,
        Number,
        Decimal,
        DateTime
    }
}
