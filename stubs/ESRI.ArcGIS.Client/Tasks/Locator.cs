// Stand-in for the mapping client API: the geocoding task; AddressToLocations asks <url>/findAddressCandidates over HTTP,
// with its parameters in the query string (where a request creator registered for the URL finds them).
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ESRI.ArcGIS.Client.Geometry;

    /// <summary>
    /// Calls a geocoding service's findAddressCandidates and reverseGeocode operations over HTTP
    /// and turns their JSON into candidates and addresses; a returned point without a spatial
    /// reference takes the answer's or the input point's. The Async methods run the call on a
    /// thread-pool thread and raise the completed event, or Failed with the exception, on the
    /// caller's synchronization context when one exists, else on the worker thread.
    /// </summary>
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
            var query = string.Join("&", form.Where(p => p.Value != null).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            var root = RestRequest.Post(Url.TrimEnd('/') + "/findAddressCandidates?" + query, new Dictionary<string, string>());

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
                    RestRequest.CopyAttributes(candidate.TryGetValue("attributes", out var a) ? a : null, attributes);
                    result.Add(new AddressCandidate(
                        candidate.TryGetValue("address", out var address) ? address as string : null,
                        location,
                        candidate.TryGetValue("score", out var score) && score != null ? (int)Math.Round(Convert.ToDouble(score, CultureInfo.InvariantCulture)) : 0,
                        attributes));
                }
            return result;
        }
    
        public event EventHandler<AddressToLocationsEventArgs> AddressToLocationsCompleted;

        public event EventHandler<AddressEventArgs> LocationToAddressCompleted;

        public event EventHandler<TaskFailedEventArgs> Failed;

        /// <summary>
        /// Runs AddressToLocations on a worker thread and raises AddressToLocationsCompleted (or Failed) on the thread's
        /// synchronization context (the dispatcher when started from the UI thread).
        /// </summary>
        public void AddressToLocationsAsync(AddressToLocationsParameters parameters, object userState = null)
        {
            run(() => AddressToLocations(parameters), results => raise(AddressToLocationsCompleted, new AddressToLocationsEventArgs(results, userState)), userState);
        }

        /// <summary>
        /// Asks &lt;url&gt;/reverseGeocode for the address nearest the point, within the distance given (in metres), and
        /// raises LocationToAddressCompleted (or Failed).
        /// </summary>
        public void LocationToAddressAsync(MapPoint location, double distance, object userState = null)
        {
            run(() => LocationToAddress(location, distance), address => raise(LocationToAddressCompleted, new AddressEventArgs(address, userState)), userState);
        }

        public Address LocationToAddress(MapPoint location, double distance)
        {
            var form = new Dictionary<string, string>
            {
                { "location", string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.X, location.Y) },
                { "distance", distance.ToString(CultureInfo.InvariantCulture) },
                { "outSR", RestRequest.SpatialReferenceText(location.SpatialReference) },
                { "token", Token }
            };
            if (location.SpatialReference != null)
                form["location"] = new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(GeometryJson.Write(location));
            var root = RestRequest.Post(Url.TrimEnd('/') + "/reverseGeocode", form);
            var attributes = new Dictionary<string, object>();
            RestRequest.CopyAttributes(root.TryGetValue("address", out var a) ? a : null, attributes);
            var point = root.TryGetValue("location", out var l) ? GeometryJson.Read(l as IDictionary<string, object>) as MapPoint : null;
            if (point != null && point.SpatialReference == null)
                point.SpatialReference = location.SpatialReference;
            return new Address(attributes, point);
        }

        private void run<T>(Func<T> request, Action<T> completed, object userState)
        {
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                Action report;
                try
                {
                    T result = request();
                    report = () => completed(result);
                }
                catch (Exception ex)
                {
                    report = () => raise(Failed, new TaskFailedEventArgs(ex, userState));
                }
                if (context != null)
                    context.Post(__ => report(), null);
                else
                    report();
            });
        }

        private void raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
                handler(this, args);
        }
}
}
