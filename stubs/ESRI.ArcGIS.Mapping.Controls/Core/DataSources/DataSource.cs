// Stand-in for the mapping framework: a source of layers, known to the framework by its id.
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    public abstract class DataSource
    {
        public abstract string ID { get; }
    }
}
