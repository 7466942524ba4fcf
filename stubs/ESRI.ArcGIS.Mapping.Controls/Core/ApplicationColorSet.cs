// Stand-in for the mapping framework: the colours of the application's theme.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ApplicationColorSet
    {
    }
}
