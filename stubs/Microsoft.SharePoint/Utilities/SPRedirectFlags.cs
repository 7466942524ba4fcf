// Stand-in for SharePoint's redirect options (in-memory farm).
using System;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0, CheckUrl = 1, Trusted = 2, RelativeToLayoutsPage = 4, UseSource = 8, DoNotEncodeUrl = 16,
        DoNotEndResponse = 32, RelativeToLocalizedLayoutsPage = 64, Static = 128
    }
}
