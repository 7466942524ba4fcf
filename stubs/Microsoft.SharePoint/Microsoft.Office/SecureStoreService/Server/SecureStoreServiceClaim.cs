// Stand-in for the Secure Store (in-memory credential store for the parts' server code): a claim that may administer or use a target application.
using Microsoft.SharePoint.Administration.Claims;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class SecureStoreServiceClaim
    {
        public SecureStoreServiceClaim(SPClaim claim)
        {
            ClaimType = claim.ClaimType;
            ClaimValue = claim.Value;
            ClaimIssuer = claim.OriginalIssuer;
        }

        public SecureStoreServiceClaim(string claimType, string claimIssuer, string claimValue)
        {
            ClaimType = claimType;
            ClaimIssuer = claimIssuer;
            ClaimValue = claimValue;
        }

        public string ClaimType { get; }

        public string ClaimIssuer { get; }

        public string ClaimValue { get; }
    }
}
