// Stand-in for a claim (in-memory farm): type, value, value type and issuer.
namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaim
    {
        public SPClaim(string claimType, string value, string valueType, string originalIssuer)
        {
            ClaimType = claimType;
            Value = value;
            ValueType = valueType;
            OriginalIssuer = originalIssuer;
        }

        public string ClaimType { get; }

        public string Value { get; }

        public string ValueType { get; }

        public string OriginalIssuer { get; }

        public override string ToString()
        {
            return ClaimType + "|" + OriginalIssuer + "|" + Value;
        }
    }
}
