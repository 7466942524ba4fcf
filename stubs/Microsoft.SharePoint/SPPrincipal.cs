// Stand-in for SharePoint's principal base class (in-memory farm for the parts' server code).
namespace Microsoft.SharePoint
{
    public abstract class SPPrincipal
    {
        public int ID { get; internal set; }
        public string Name { get; set; }
        public string LoginName { get; internal set; }
    }
}
