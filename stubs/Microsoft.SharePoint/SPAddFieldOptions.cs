// Stand-in for SharePoint's options for adding a field as XML (in-memory farm).
using System;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPAddFieldOptions
    {
        Default = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16, AddFieldCheckDisplayName = 32
    }
}
