// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the identifier values of an external item.
namespace Microsoft.BusinessData.Runtime
{
    public class Identity
    {
        private readonly object[] values;

        public Identity(object identifierValue)
        {
            values = new[] { identifierValue };
        }

        public Identity(object[] identifierValues)
        {
            values = identifierValues ?? new object[0];
        }

        public object[] GetIdentifierValues()
        {
            return (object[])values.Clone();
        }
    }
}
