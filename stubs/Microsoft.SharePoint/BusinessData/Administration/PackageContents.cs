// Stand-in for Business Connectivity Services: which parts of a BDC model package are imported.
namespace Microsoft.SharePoint.BusinessData.Administration
{
    using System;

    [Flags]
    public enum PackageContents
    {
        None = 0,
        Model = 1,
        Properties = 2,
        LocalizedNames = 4,
        Permissions = 8,
        InlineProxies = 16
    }
}
