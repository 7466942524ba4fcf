// Stand-in for the mapping client API: a spatial reference, given by a well-known id or a well-known text.
namespace ESRI.ArcGIS.Client.Geometry
{
    public class SpatialReference
    {
        public SpatialReference() { }

        public SpatialReference(int wkid)
        {
            WKID = wkid;
        }

        public int WKID { get; set; }

        public string WKT { get; set; }

        /// <summary>Two references are equal when their well-known ids, or else their well-known texts, match.</summary>
        public override bool Equals(object obj)
        {
            var other = obj as SpatialReference;
            if (other == null)
                return false;
            return WKID > 0 || other.WKID > 0 ? WKID == other.WKID : WKT == other.WKT;
        }

        public override int GetHashCode()
        {
            return WKID > 0 ? WKID : (WKT ?? string.Empty).GetHashCode();
        }
    }
}
