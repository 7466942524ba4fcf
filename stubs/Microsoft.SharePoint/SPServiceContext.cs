// Stand-in for a service context (in-memory farm): the site collection that service calls are made for.
namespace Microsoft.SharePoint
{
    public class SPServiceContext
    {
        private SPServiceContext(SPSite site)
        {
            Site = site;
        }

        public SPSite Site { get; }

        public static SPServiceContext Current
        {
            get { return SPContext.Current == null ? null : new SPServiceContext(SPContext.Current.Site); }
        }

        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext(site);
        }
    }
}
