// Stand-in for a date and time field (in-memory farm): values are kept as DateTime.
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// GetFieldValue returns the given string unchanged here, whereas SharePoint's returns a
    /// DateTime.
    /// </summary>
    public class SPFieldDateTime : SPField
    {
        public SPFieldDateTime(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "DateTime"); }

        public SPFieldDateTime(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.DateTime; } }

        internal override object ToStored(object value)
        {
            if (value == null || value is DateTime)
                return value;
            string s = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (s.Length == 0)
                return null;
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
