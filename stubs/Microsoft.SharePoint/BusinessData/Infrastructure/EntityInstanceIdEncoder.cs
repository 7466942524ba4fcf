// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): turns an external item's identifier values into one string kept in a list column, and back, keeping each
// value's type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint.BusinessData.Infrastructure
{
    /// <summary>
    /// Turns each identifier value into a one-letter type code plus its escaped invariant text,
    /// joined behind a "__" prefix. This format is the stub's own, so SharePoint's encoder gives
    /// other strings for the same values.
    /// </summary>
    public static class EntityInstanceIdEncoder
    {
        private static readonly Dictionary<char, Type> codes = new Dictionary<char, Type>
        {
            { 'S', typeof(string) }, { 'i', typeof(int) }, { 'l', typeof(long) }, { 's', typeof(short) }, { 'b', typeof(byte) },
            { 'd', typeof(decimal) }, { 'f', typeof(double) }, { 'r', typeof(float) }, { 'g', typeof(Guid) },
            { 't', typeof(DateTime) }, { 'o', typeof(bool) }, { 'u', typeof(uint) }, { 'U', typeof(ulong) }
        };

        public static string EncodeEntityInstanceId(object[] identifierValues)
        {
            if (identifierValues == null)
                throw new ArgumentNullException("identifierValues");
            return "__" + string.Join("|", identifierValues.Select(Encode));
        }

        public static object[] DecodeEntityInstanceId(string encodedId)
        {
            if (encodedId == null || !encodedId.StartsWith("__"))
                throw new ArgumentException("Not an encoded entity instance id: " + encodedId);
            string body = encodedId.Substring(2);
            if (body.Length == 0)
                return new object[0];
            return body.Split('|').Select(Decode).ToArray();
        }

        private static string Encode(object value)
        {
            if (value == null)
                return "n";
            char code = codes.FirstOrDefault(kv => kv.Value == value.GetType()).Key;
            if (code == default(char))
                throw new ArgumentException("An identifier of type " + value.GetType() + " cannot be encoded.");
            string text = value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return code + Uri.EscapeDataString(text);
        }

        private static object Decode(string part)
        {
            if (part == "n")
                return null;
            Type type = codes[part[0]];
            string text = Uri.UnescapeDataString(part.Substring(1));
            if (type == typeof(Guid))
                return new Guid(text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
