// Stand-in for the mapping client API: a feature template of a feature service layer (the parts only carry it in their JSON data classes).
namespace ESRI.ArcGIS.Client.FeatureService
{
    using System.Runtime.Serialization;

    [DataContract]
    public class FeatureTemplate
    {
    }
}
