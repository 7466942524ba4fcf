// Stand-in for a yes/no field (in-memory farm): values are kept as bool.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// GetFieldValue returns the given string unchanged here, whereas SharePoint's returns a bool.
    /// </summary>
    public class SPFieldBoolean : SPField
    {
        public SPFieldBoolean(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "Boolean"); }

        public SPFieldBoolean(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.Boolean; } }

        internal override object ToStored(object value)
        {
            if (value == null || value is bool)
                return value;
            string s = Convert.ToString(value).Trim();
            if (s.Length == 0)
                return null;
            return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "yes", StringComparison.OrdinalIgnoreCase);
        }
    }
}
