// Stand-in for the farm's web service (in-memory farm): holds the web applications.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebService : SPService
    {
        internal readonly List<SPWebApplication> WebApplicationStore = new List<SPWebApplication>();

        internal SPWebService(SPFarm farm) : base(string.Empty, farm)
        {
        }

        public SPWebApplicationCollection WebApplications { get { return new SPWebApplicationCollection(WebApplicationStore); } }
    }
}
