// Stand-in for the mapping client API: the names of the fields a query brings back.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System.Collections.Generic;

    public class OutFields : List<string>
    {
    }
}
