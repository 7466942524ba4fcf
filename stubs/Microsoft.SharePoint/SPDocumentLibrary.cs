// Stand-in for a document library (in-memory farm): a list whose items are the files in its folders.
namespace Microsoft.SharePoint
{
    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, string title, string description, SPListTemplateType template, SPFolder rootFolder)
            : base(web, title, description, template, rootFolder)
        {
        }
    }
}
