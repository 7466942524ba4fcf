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
