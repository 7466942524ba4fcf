// Stand-in for the mapping client API: runs a query on a map or feature service layer by posting it to
// <url>/query over HTTP (RestRequest) and reading the feature-set JSON that comes back.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System.Collections.Generic;

    public class QueryTask
    {
        public QueryTask() { }

        public QueryTask(string url)
        {
            Url = url;
        }

        public string Url { get; set; }

        public string Token { get; set; }

        public FeatureSet Execute(Query query)
        {
            var form = new Dictionary<string, string>
            {
                { "where", query.Where },
                { "outFields", query.OutFields != null && query.OutFields.Count > 0 ? string.Join(",", query.OutFields) : null },
                { "returnGeometry", query.ReturnGeometry ? "true" : "false" },
                { "token", Token },
                { "outSR", RestRequest.SpatialReferenceText(query.OutSpatialReference) }
            };
            var root = RestRequest.Post(Url.TrimEnd('/') + "/query", form);
            return FeatureSet.FromDictionary(root);
        }
    }
}
