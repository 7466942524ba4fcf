// Stand-in for a web's string property bag (in-memory farm); Update keeps nothing more since the bag is kept as is.
using System.Collections.Specialized;

namespace Microsoft.SharePoint.Utilities
{
    public class SPPropertyBag : StringDictionary
    {
        public void Update()
        {
        }
    }
}
