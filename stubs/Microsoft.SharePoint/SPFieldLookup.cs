// Stand-in for a lookup field (in-memory farm): values are kept as "id;#text" strings.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// GetFieldValue returns the given string unchanged here, whereas SharePoint's returns an
    /// SPFieldLookupValue or a collection of them.
    /// </summary>
    public class SPFieldLookup : SPField
    {
        public SPFieldLookup(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "Lookup"); }

        public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.Lookup; } }

        internal override object ToStored(object value)
        {
            return value == null ? null : value.ToString();
        }

        public override string GetFieldValueAsText(object value)
        {
            string s = value == null ? string.Empty : value.ToString();
            int hash = s.IndexOf(";#", StringComparison.Ordinal);
            return hash < 0 ? s : s.Substring(hash + 2);
        }
    }
}
