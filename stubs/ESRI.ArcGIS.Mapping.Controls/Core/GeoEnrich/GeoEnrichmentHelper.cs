// Stand-in for the mapping framework's enrichment client: posts the study areas to <LocationServer.Url>/GeoEnrichment/Enrich
// over HTTP (the client API's RestRequest). The returned attributes are written into the request's own features (and
// under each requested variable id whose last part names a returned field), and also handed back in the result.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Tasks;

    public static class GeoEnrichmentHelper
    {
        public static LocationServer LocationServer { get; set; }

        public static GeoEnrichmentResult GeoEnrich(GeoEnrichmentParameters parameters, string token)
        {
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var studyAreas = parameters.Features.Select(f => new Dictionary<string, object>
            {
                { "geometry", serializer.DeserializeObject(f.Geometry.ToJson()) },
                { "attributes", f.Attributes ?? new Dictionary<string, object>() }
            }).ToArray();
            var form = new Dictionary<string, string>
            {
                { "studyAreas", serializer.Serialize(studyAreas) },
                { "dataCollections", serializer.Serialize(parameters.EnrichmentPacks) },
                { "analysisVariables", serializer.Serialize(parameters.EnrichmentAttributes.Select(a => a.Id).ToArray()) },
                { "inSR", WkidText(parameters.InSR) },
                { "outSR", WkidText(parameters.OutSR) },
                { "useData", parameters.UseData },
                { "token", token }
            };
            if (parameters.StudyAreaOptions != null)
                form["studyAreasOptions"] = serializer.Serialize(new Dictionary<string, object>
                {
                    { "areaType", parameters.StudyAreaOptions.BufferType == BufferType.DriveTime ? "DriveTimeBuffer" : "RingBuffer" },
                    { "bufferUnits", parameters.StudyAreaOptions.Units },
                    { "bufferRadii", new[] { parameters.StudyAreaOptions.Radius } }
                });

            var result = new GeoEnrichmentResult();
            IDictionary<string, object> root;
            try
            {
                root = RestRequest.Post(LocationServer.Url.TrimEnd('/') + "/GeoEnrichment/Enrich", form);
            }
            catch (InvalidOperationException ex)
            {
                result.Error = ex.Message;
                return result;
            }

            var returned = ReturnedAttributes(root);
            result.Features = new Feature[returned.Count];
            for (int i = 0; i < returned.Count; i++)
            {
                var attributes = new Dictionary<string, object>(returned[i]);
                foreach (var attribute in parameters.EnrichmentAttributes)
                {
                    string field = attribute.Id.Substring(attribute.Id.LastIndexOf('.') + 1);
                    if (!attributes.ContainsKey(attribute.Id) && attributes.ContainsKey(field))
                        attributes[attribute.Id] = attributes[field];
                }
                result.Features[i] = new Feature { Geometry = i < parameters.Features.Length ? parameters.Features[i].Geometry : null, Attributes = attributes };
                if (i < parameters.Features.Length)
                {
                    if (parameters.Features[i].Attributes == null)
                        parameters.Features[i].Attributes = new Dictionary<string, object>();
                    foreach (var pair in attributes)
                        parameters.Features[i].Attributes[pair.Key] = pair.Value;
                }
            }
            return result;
        }

        /// <summary>The attributes of the features in results[0].value.FeatureSet[0].</summary>
        static List<IDictionary<string, object>> ReturnedAttributes(IDictionary<string, object> root)
        {
            var list = new List<IDictionary<string, object>>();
            var results = root.ContainsKey("results") ? root["results"] as IList : null;
            var value = results != null && results.Count > 0 && results[0] is IDictionary<string, object> r && r.ContainsKey("value") ? r["value"] as IDictionary<string, object> : null;
            var featureSets = value != null && value.ContainsKey("FeatureSet") ? value["FeatureSet"] as IList : null;
            var featureSet = featureSets != null && featureSets.Count > 0 ? featureSets[0] as IDictionary<string, object> : null;
            var features = featureSet != null && featureSet.ContainsKey("features") ? featureSet["features"] as IEnumerable : null;
            if (features != null)
                foreach (var f in features)
                    if (f is IDictionary<string, object> feature && feature.ContainsKey("attributes") && feature["attributes"] is IDictionary<string, object> a)
                    {
                        var attributes = new Dictionary<string, object>();
                        RestRequest.CopyAttributes(a, attributes);
                        list.Add(attributes);
                    }
            return list;
        }

        static string WkidText(SpatialReference spatialReference)
        {
            return spatialReference == null ? null : spatialReference.WKID.ToString();
        }
    }
}
