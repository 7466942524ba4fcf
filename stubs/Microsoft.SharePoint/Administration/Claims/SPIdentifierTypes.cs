// Stand-in for SharePoint's identifier kinds for claims (in-memory farm).
namespace Microsoft.SharePoint.Administration.Claims
{
    public enum SPIdentifierTypes
    {
        WindowsSamAccountName = 0, WindowsSecurityIdentifier = 1, FormsUser = 2, FormsRole = 3, EncodedClaim = 4
    }
}
