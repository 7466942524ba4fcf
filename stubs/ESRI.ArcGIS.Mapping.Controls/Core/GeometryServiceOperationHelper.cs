// Stand-in for the mapping framework: geometry service operations on framework objects; projects address candidates' locations.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Tasks;

    public class GeometryServiceOperationHelper
    {
        public GeometryServiceOperationHelper(string geometryServiceUrl)
        {
            GeometryServiceUrl = geometryServiceUrl;
        }

        public string GeometryServiceUrl { get; private set; }

        public event System.EventHandler<ProjectGraphicsCompletedEventArgs> ProjectGraphicsCompleted;

        public event System.EventHandler<ProjectPointsCompletedEventArgs> ProjectPointsCompleted;

        /// <summary>
        /// Raised instead of a completion when a geometry service operation fails.
        /// </summary>
        public event System.EventHandler<ExceptionEventArgs> GeometryServiceOperationFailed;

        public void ProjectGraphics(IList<Graphic> graphics, SpatialReference outSpatialReference)
        {
            ProjectGraphics(graphics, outSpatialReference, null);
        }

        /// <summary>
        /// Projects the graphics on a worker thread; ProjectGraphicsCompleted comes back on the caller's
        /// synchronization context (the UI thread) with new graphics in the same order.
        /// </summary>
        public void ProjectGraphics(IList<Graphic> graphics, SpatialReference outSpatialReference, object userState)
        {
            var input = graphics.ToList();
            RunAsync(userState, () => new GeometryService(GeometryServiceUrl).Project(input, outSpatialReference, null, false),
                () => ProjectGraphicsCompleted, result => new ProjectGraphicsCompletedEventArgs { Graphics = result, UserState = userState });
        }

        /// <summary>
        /// Projects the points on a worker thread; ProjectPointsCompleted comes back on the caller's synchronization
        /// context with the projected points in the same order.
        /// </summary>
        public void ProjectPoints(PointCollection points, SpatialReference outSpatialReference, object userState)
        {
            var input = points.Select(p => new Graphic { Geometry = p }).ToList();
            RunAsync(userState, () => new GeometryService(GeometryServiceUrl).Project(input, outSpatialReference, null, false),
                () => ProjectPointsCompleted,
                result => new ProjectPointsCompletedEventArgs { Points = new PointCollection(result.Select(g => g.Geometry).OfType<MapPoint>()), UserState = userState });
        }

        private void RunAsync<TArgs>(object userState, System.Func<IList<Graphic>> project,
            System.Func<System.EventHandler<TArgs>> handler, System.Func<IList<Graphic>, TArgs> args) where TArgs : System.EventArgs
        {
            var operation = System.ComponentModel.AsyncOperationManager.CreateOperation(userState);
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                IList<Graphic> result;
                try
                {
                    result = project();
                }
                catch (System.Exception ex)
                {
                    operation.PostOperationCompleted(o =>
                    {
                        var operationFailed = GeometryServiceOperationFailed;
                        if (operationFailed != null)
                            operationFailed(this, new ExceptionEventArgs(ex, userState));
                    }, null);
                    return;
                }
                operation.PostOperationCompleted(o =>
                {
                    var completed = handler();
                    if (completed != null)
                        completed(this, args(result));
                }, null);
            });
        }

        /// <summary>
        /// The candidates in the same order with their locations projected in one request;
        /// candidates without a location keep none.
        /// </summary>
        public List<AddressCandidate> ProjectAddressCandidates(List<AddressCandidate> candidates, SpatialReference outSpatialReference)
        {
            var located = candidates.Where(c => c.Location != null).ToList();
            var projected = new GeometryService(GeometryServiceUrl).Project(located.Select(c => new Graphic { Geometry = c.Location }).ToList(), outSpatialReference, null, false);
            var result = new List<AddressCandidate>();
            int i = 0;
            foreach (var candidate in candidates)
            {
                MapPoint location = null;
                if (candidate.Location != null)
                    location = i < projected.Count ? projected[i++].Geometry as MapPoint : null;
                result.Add(new AddressCandidate(candidate.Address, location, candidate.Score, candidate.Attributes));
            }
            return result;
        }
    }
}
