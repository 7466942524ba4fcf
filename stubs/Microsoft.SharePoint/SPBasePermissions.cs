// Stand-in for SharePoint's permission mask (in-memory farm for the parts' server code).
using System;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0, ViewListItems = 0x1, AddListItems = 0x2, EditListItems = 0x4, DeleteListItems = 0x8,
        ManageLists = 0x800, ViewPages = 0x20000, ManageWeb = 0x40000000, FullMask = 0x7FFFFFFFFFFFFFFF
    }
}
