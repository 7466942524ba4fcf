// Stand-in for a CAML list query (in-memory farm): the Where part of Query is evaluated by SPList.GetItems.
namespace Microsoft.SharePoint
{
    public class SPQuery
    {
        public SPQuery()
        {
            Query = string.Empty;
            ViewFields = string.Empty;
        }

        public SPQuery(SPView view)
        {
            Query = view.Query;
            RowLimit = view.RowLimit;
            ViewFields = string.Empty;
        }

        public string Query { get; set; }

        public string ViewFields { get; set; }

        public uint RowLimit { get; set; }

        public SPFolder Folder { get; set; }
    }
}
