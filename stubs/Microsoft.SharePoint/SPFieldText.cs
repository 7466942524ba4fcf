// Stand-in for a single-line text field (in-memory farm).
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Unlike SharePoint's class, this stub has no MaxLength property.
    /// </summary>
    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { SetAttr("Type", "Text"); }

        public SPFieldText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        internal override SPFieldType BaseType { get { return SPFieldType.Text; } }

        internal override object ToStored(object value)
        {
            return value == null ? null : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
