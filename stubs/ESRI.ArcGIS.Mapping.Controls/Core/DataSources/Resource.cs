// Stand-in for the mapping framework: an item of a data source's catalog (a project, a list, a view...), with the
// data source's own details in Tag.
namespace ESRI.ArcGIS.Mapping.Core.DataSources
{
    public class Resource
    {
        public ResourceType ResourceType { get; set; }

        public string DisplayName { get; set; }

        public string Url { get; set; }

        public object Tag { get; set; }
    }
}
