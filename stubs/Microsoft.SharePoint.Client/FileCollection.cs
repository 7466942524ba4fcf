// Stand-in for the files of a folder in the client object model.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class FileCollection : ClientObjectCollection<File>
    {
        private readonly Folder folder;

        internal FileCollection(ClientContext context, Folder folder)
            : base(context)
        {
            this.folder = folder;
        }

        internal override IEnumerable<File> RetrieveItems()
        {
            return FromServerItems(folder.ServerObject.Files.Cast<SPFile>(), server => new File(Context, server));
        }
    }
}
