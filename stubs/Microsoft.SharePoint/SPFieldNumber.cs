// Stand-in for a number field (in-memory farm): values are kept as double, as SharePoint returns them.
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// GetFieldValue returns the given string unchanged here, whereas SharePoint's returns a
    /// double.
    /// </summary>
    public class SPFieldNumber : SPField
    {
        public SPFieldNumber(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "Number"); }

        public SPFieldNumber(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.Number; } }

        internal override object ToStored(object value)
        {
            if (value == null || (value is string && ((string)value).Trim().Length == 0))
                return null;
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new ArgumentException("Invalid number value: " + value);
            }
        }
    }
}
