// Stand-in for a content type id (in-memory farm): the hex string, with child ids starting with their parent's.
using System;

namespace Microsoft.SharePoint
{
    // Serializable: pages keep it in view state.
    [Serializable]
    public struct SPContentTypeId
    {
        private readonly string id;

        public SPContentTypeId(string id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return id;
        }

        public override bool Equals(object obj)
        {
            return obj is SPContentTypeId && string.Equals(id, ((SPContentTypeId)obj).id, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (id ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }

        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }
    }
}
