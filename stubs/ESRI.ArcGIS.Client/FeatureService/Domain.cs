// Stand-in for the mapping client API: the domain of a feature service field (the parts only carry it in their JSON data classes).
namespace ESRI.ArcGIS.Client.FeatureService
{
    using System.Runtime.Serialization;

    [DataContract]
    public class Domain
    {
    }
}
