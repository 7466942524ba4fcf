// Stand-in for the mapping framework: marks a graphics layer whose graphics a custom layer type creates.
namespace ESRI.ArcGIS.Mapping.Core
{
    public interface ICustomGraphicsLayer
    {
    }
}
