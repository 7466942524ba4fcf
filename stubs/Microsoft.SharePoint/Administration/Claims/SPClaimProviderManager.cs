// Stand-in for the farm's claim provider manager (in-memory farm): turns users and Windows account names into
// name-identifier claims issued by Windows.
using System;

namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaimProviderManager
    {
        internal const string NameIdentifierClaimType = "http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname";
        private const string StringValueType = "http://www.w3.org/2001/XMLSchema#string";

        private SPClaimProviderManager()
        {
        }

        public static SPClaimProviderManager Local { get; } = new SPClaimProviderManager();

        public SPClaim ConvertSPUserToClaim(SPUser user)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            return ConvertIdentifierToClaim(user.LoginName, SPIdentifierTypes.WindowsSamAccountName);
        }

        public SPClaim ConvertIdentifierToClaim(string identifier, SPIdentifierTypes identifierType)
        {
            if (string.IsNullOrEmpty(identifier))
                throw new ArgumentException("An identifier is needed.", "identifier");
            // Every identifier type here gets the same logon-name claim type, and the identifier
            // is kept as is; SharePoint instead decodes an EncodedClaim identifier into the claim
            // it encodes.
            string issuer = identifierType == SPIdentifierTypes.FormsUser || identifierType == SPIdentifierTypes.FormsRole ? "Forms" : "Windows";
            return new SPClaim(NameIdentifierClaimType, identifier, StringValueType, issuer);
        }
    }
}
