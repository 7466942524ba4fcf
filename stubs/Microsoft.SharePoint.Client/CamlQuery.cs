// Stand-in for a client item query: the CAML View element (Query, ViewFields, RowLimit) and the folder to look in.
namespace Microsoft.SharePoint.Client
{
    public class CamlQuery
    {
        public string ViewXml { get; set; }

        public string FolderServerRelativeUrl { get; set; }
    }
}
