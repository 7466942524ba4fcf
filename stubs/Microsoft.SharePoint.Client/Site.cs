// Stand-in for a site collection in the client object model (a part names the type; none of its members is called).
namespace Microsoft.SharePoint.Client
{
    public sealed class Site : ClientObject
    {
        internal Site(ClientContext context)
            : base(context)
        {
        }

        internal override void Retrieve()
        {
        }
    }
}
