// Stand-in for the files of a folder in the client object model.
using System.Collections.Generic;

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
            foreach (SPFile file in ServerBridge.GetFiles(folder.ServerObject))
            {
                SPFile server = file;
                yield return new File(Context, () => server);
            }
        }
    }
}
