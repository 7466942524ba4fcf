// Stand-in for the mapping client API: the geocoding task; AddressToLocations asks <url>/findAddressCandidates over HTTP.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using ESRI.ArcGIS.Client.Geometry;

    public class Locator
    {
        public Locator() { }

        public Locator(string url)
        {
            Url = url;
        }

        public string Url { get; set; }

        public string Token { get; set; }

        /// <summary>The candidates in the service's order, located in the answer's spatial reference.</summary>
        public List<AddressCandidate> AddressToLocations(AddressToLocationsParameters parameters)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in parameters.Address)
                form[pair.Key] = pair.Value;
            form["outFields"] = "*";
            form["outSR"] = RestRequest.SpatialReferenceText(parameters.OutSpatialReference);
            form["token"] = Token;
            var root = RestRequest.Post(Url.TrimEnd('/') + "/findAddressCandidates", form);

            var spatialReference = GeometryJson.ReadSpatialReference(root.TryGetValue("spatialReference", out var sr) ? sr as IDictionary<string, object> : null);
            var result = new List<AddressCandidate>();
            if (root.TryGetValue("candidates", out var candidates) && candidates is IEnumerable list)
                foreach (var item in list)
                {
                    var candidate = item as IDictionary<string, object>;
                    if (candidate == null)
                        continue;
                    var location = candidate.TryGetValue("location", out var l) ? GeometryJson.Read(l as IDictionary<string, object>) as MapPoint : null;
                    if (location != null && location.SpatialReference == null)
                        location.SpatialReference = spatialReference;
                    var attributes = new Dictionary<string, object>();
                    if (candidate.TryGetValue("attributes", out var a) && a is IDictionary<string, object> values)
                        foreach (var pair in values)
                            attributes[pair.Key] = pair.Value is decimal d ? (object)(double)d : pair.Value;
                    result.Add(new AddressCandidate(
                        candidate.TryGetValue("address", out var address) ? address as string : null,
                        location,
                        candidate.TryGetValue("score", out var score) && score != null ? (int)Math.Round(Convert.ToDouble(score, CultureInfo.InvariantCulture)) : 0,
                        attributes));
                }
            return result;
        }
    }
}
