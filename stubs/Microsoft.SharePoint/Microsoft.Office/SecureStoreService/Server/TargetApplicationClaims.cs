// Stand-in for the Secure Store (in-memory credential store for the parts' server code): who administers a target application and who its group credentials are for.
using System.Collections.Generic;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class TargetApplicationClaims
    {
        public TargetApplicationClaims(IList<SecureStoreServiceClaim> administratorClaims, IList<SecureStoreServiceClaim> groupClaims, IList<SecureStoreServiceClaim> ticketRedeemerClaims)
        {
            AdministratorClaims = administratorClaims ?? new List<SecureStoreServiceClaim>();
            GroupClaims = groupClaims ?? new List<SecureStoreServiceClaim>();
            TicketRedeemerClaims = ticketRedeemerClaims ?? new List<SecureStoreServiceClaim>();
        }

        public IList<SecureStoreServiceClaim> AdministratorClaims { get; }

        public IList<SecureStoreServiceClaim> GroupClaims { get; }

        public IList<SecureStoreServiceClaim> TicketRedeemerClaims { get; }
    }
}
