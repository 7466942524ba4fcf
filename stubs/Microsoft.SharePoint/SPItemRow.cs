// Stand-in (in-memory farm): one stored row of a list: its field values and the file or folder it stands for.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    internal sealed class SPItemRow
    {
        internal int Id;
        internal int Version;
        internal Guid UniqueId = Guid.NewGuid();
        internal Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal SPFile File;
        internal SPFolder Folder;         // set when the row stands for a folder
        internal SPFolder ParentFolder;   // the folder the row sits in
    }
}
