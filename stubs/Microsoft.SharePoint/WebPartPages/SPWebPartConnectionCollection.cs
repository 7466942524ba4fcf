// Stand-in for SharePoint's collection of a page's web part connections.
namespace Microsoft.SharePoint.WebPartPages
{
    using System.Collections.ObjectModel;

    public class SPWebPartConnectionCollection : Collection<SPWebPartConnection>
    {
    }
}
