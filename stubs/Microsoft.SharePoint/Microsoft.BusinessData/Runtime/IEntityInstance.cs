// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): an external item; Update and Delete go to the connector's Updater and Deleter.
namespace Microsoft.BusinessData.Runtime
{
    public interface IEntityInstance
    {
        object this[string fieldName] { get; set; }

        void Update();

        void Delete();
    }
}
