// Stand-in for SharePoint's item base class (in-memory farm).
namespace Microsoft.SharePoint
{
    public abstract class SPItem
    {
        public abstract int ID { get; }

        public abstract object this[string fieldName] { get; set; }

        public abstract void Update();

        public abstract void Delete();
    }
}
