// Stand-in helper (in-memory farm): evaluates the Where and OrderBy parts of a CAML query against stored rows.
// Comparisons: Eq, Neq, Lt, Gt, Leq, Geq, Contains, BeginsWith, In, IsNull, IsNotNull, joined by And and Or. As in
// SharePoint, a field with no value matches none of the value comparisons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal static class SPCaml
    {
        internal static IEnumerable<SPItemRow> Apply(SPList list, string query, IEnumerable<SPItemRow> rows)
        {
            if (string.IsNullOrWhiteSpace(query))
                return rows;
            XElement root = XElement.Parse("<Query>" + query + "</Query>");
            XElement where = root.Element("Where");
            if (where != null && where.Elements().Any())
            {
                XElement condition = where.Elements().First();
                rows = rows.Where(r => Matches(list, condition, r)).ToList();
            }
            XElement orderBy = root.Element("OrderBy");
            if (orderBy != null)
            {
                IOrderedEnumerable<SPItemRow> ordered = null;
                foreach (XElement fieldRef in orderBy.Elements("FieldRef"))
                {
                    string name = Field(list, fieldRef).InternalName;
                    bool descending = string.Equals((string)fieldRef.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<SPItemRow, object> key = r => Value(r, name);
                    IComparer<object> comparer = Comparer<object>.Create(CompareValues);
                    if (ordered == null)
                        ordered = descending ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer);
                    else
                        ordered = descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer);
                }
                if (ordered != null)
                    rows = ordered.ToList();
            }
            return rows;
        }

        private static object Value(SPItemRow row, string name)
        {
            if (string.Equals(name, "ID", StringComparison.OrdinalIgnoreCase))
                return row.Id;
            object v;
            return row.Values.TryGetValue(name, out v) ? v : null;
        }

        private static SPField Field(SPList list, XElement fieldRef)
        {
            string name = (string)fieldRef.Attribute("Name") ?? (string)fieldRef.Attribute("ID");
            SPField field = list.Fields.Find(name);
            if (field == null)
            {
                Guid id;
                if (Guid.TryParse(name, out id) && list.Fields.Contains(id))
                    return list.Fields[id];
                throw new SPException("One or more field types are not installed properly. (" + name + ")");
            }
            return field;
        }

        private static bool Matches(SPList list, XElement e, SPItemRow row)
        {
            switch (e.Name.LocalName)
            {
                // And and Or here take any number of children; SharePoint's CAML allows exactly
                // two, so more conditions must be written as nested pairs.
                case "And":
                    return e.Elements().All(c => Matches(list, c, row));
                case "Or":
                    return e.Elements().Any(c => Matches(list, c, row));
            }
            XElement fieldRef = e.Element("FieldRef");
            if (fieldRef == null)
                throw new SPException("Invalid CAML: " + e.Name.LocalName + " has no FieldRef.");
            SPField field = Field(list, fieldRef);
            object value = Value(row, field.InternalName);
            bool lookupId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            if (value is string && lookupId)
            {
                string s = (string)value;
                int hash = s.IndexOf(";#", StringComparison.Ordinal);
                value = hash < 0 ? s : s.Substring(0, hash);
            }
            else if (value is string && (field is SPFieldLookup))
            {
                value = field.GetFieldValueAsText(value);
            }
            bool empty = value == null || (value is string && ((string)value).Length == 0);
            switch (e.Name.LocalName)
            {
                case "IsNull":
                    return empty;
                case "IsNotNull":
                    return !empty;
                case "In":
                    return !empty && e.Element("Values").Elements("Value").Any(v => CompareTo(value, v) == 0);
            }
            XElement valueElement = e.Element("Value");
            if (valueElement == null)
                throw new SPException("Invalid CAML: " + e.Name.LocalName + " has no Value.");
            if (empty)
                return false;
            switch (e.Name.LocalName)
            {
                case "Eq": return CompareTo(value, valueElement) == 0;
                case "Neq": return CompareTo(value, valueElement) != 0;
                case "Lt": return CompareTo(value, valueElement) < 0;
                case "Gt": return CompareTo(value, valueElement) > 0;
                case "Leq": return CompareTo(value, valueElement) <= 0;
                case "Geq": return CompareTo(value, valueElement) >= 0;
                case "Contains": return Text(value).IndexOf(valueElement.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return Text(value).StartsWith(valueElement.Value, StringComparison.OrdinalIgnoreCase);
                // Elements that SharePoint accepts, such as Membership, DateRangesOverlap and
                // Includes, end here with an SPException.
                default: throw new SPException("The CAML element " + e.Name.LocalName + " is not supported by this stand-in.");
            }
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // Compares the stored value with a CAML Value in the type the Value names.
        private static int CompareTo(object value, XElement valueElement)
        {
            string type = (string)valueElement.Attribute("Type") ?? "Text";
            string text = valueElement.Value;
            switch (type)
            {
                case "Number":
                case "Integer":
                case "Counter":
                case "Currency":
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(double.Parse(text, CultureInfo.InvariantCulture));
                case "Boolean":
                    bool b = value is bool ? (bool)value : Text(value) == "1" || string.Equals(Text(value), "true", StringComparison.OrdinalIgnoreCase);
                    return b.CompareTo(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
                // The time of day always counts in this stub, which never reads IncludeTimeValue;
                // SharePoint compares only the dates unless the Value carries
                // IncludeTimeValue="TRUE".
                case "DateTime":
                    DateTime d = value is DateTime ? (DateTime)value : DateTime.Parse(Text(value), CultureInfo.InvariantCulture);
                    return d.CompareTo(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                default:
                    return string.Compare(Text(value), text, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is IComparable && a.GetType() == b.GetType())
                return ((IComparable)a).CompareTo(b);
            return string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        }
    }
}
