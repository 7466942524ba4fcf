// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): kinds of method instance.
namespace Microsoft.BusinessData.MetadataModel
{
    public enum MethodInstanceType
    {
        Finder = 0, SpecificFinder = 1, IdEnumerator = 2, Scalar = 3, AccessChecker = 4, GenericInvoker = 5,
        ChangedIdEnumerator = 6, DeletedIdEnumerator = 7, Creator = 8, Updater = 9, Deleter = 10
    }
}
