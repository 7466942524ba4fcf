/*
 * Reads and writes the online portal's JSON for the wizard's data classes (LoadObject, SaveObject):
 * members go by their DataMember names (every public property of a class without a data
 * contract), enums by their EnumMember values, and dictionaries are plain JSON objects. A member
 * marked EmitDefaultValue = false is left out while it holds its default. The static forms hand
 * on to the mapping framework's serializer, which writes the values the hosting page exchanges
 * with the wizard.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Web.Script.Serialization;

    public class JsonSerializer
    {
        public static string Serialize<T>(T value)
        {
            return ESRI.ArcGIS.Mapping.Core.JsonSerializer.Serialize<T>(value);
        }

        public static T Deserialize<T>(string json)
        {
            return ESRI.ArcGIS.Mapping.Core.JsonSerializer.Deserialize<T>(json);
        }

        public T LoadObject<T>(string json)
        {
            object node = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(json);
            return (T)fromNode(node, typeof(T));
        }

        public string SaveObject<T>(T value)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(toNode(value));
        }

        /// <summary>
        /// The members of a class with their JSON names.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, PropertyInfo>> members(Type type)
        {
            bool isContract = type.IsDefined(typeof(DataContractAttribute), false);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                DataMemberAttribute member = property.GetCustomAttributes(typeof(DataMemberAttribute), true).OfType<DataMemberAttribute>().FirstOrDefault();
                if (isContract ? member == null : !(property.CanRead && property.CanWrite))
                    continue;
                yield return new KeyValuePair<string, PropertyInfo>(member != null && member.Name != null ? member.Name : property.Name, property);
            }
        }

        private static object fromNode(object node, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (node == null)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            type = underlying ?? type;
            if (type == typeof(object))
                return node;
            if (type.IsEnum)
                return enumFromNode(node, type);

            var map = node as IDictionary<string, object>;
            if (map != null)
            {
                Type dictionary = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>) ? type
                    : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
                if (dictionary != null)
                {
                    Type valueType = dictionary.GetGenericArguments()[1];
                    var result = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(dictionary.GetGenericArguments()) : type);
                    foreach (KeyValuePair<string, object> pair in map)
                        result[pair.Key] = fromNode(pair.Value, valueType);
                    return result;
                }

                object value = Activator.CreateInstance(type);
                object member;
                foreach (KeyValuePair<string, PropertyInfo> property in members(type))
                {
                    if (map.TryGetValue(property.Key, out member))
                        property.Value.SetValue(value, fromNode(member, property.Value.PropertyType), null);
                }
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (method.IsDefined(typeof(OnDeserializedAttribute), false))
                        method.Invoke(value, new object[] { new StreamingContext() });
                }
                return value;
            }

            var items = node as IList;
            if (items != null && type != typeof(string))
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(fromNode(items[i], elementType), i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type);
                foreach (object item in items)
                    list.Add(fromNode(item, elementType));
                return list;
            }

            return Convert.ChangeType(node, type, CultureInfo.InvariantCulture);
        }

        private static object enumFromNode(object node, Type type)
        {
            string text = node as string;
            if (text == null)
                return Enum.ToObject(type, Convert.ToInt64(node, CultureInfo.InvariantCulture));
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                EnumMemberAttribute member = field.GetCustomAttributes(typeof(EnumMemberAttribute), false).OfType<EnumMemberAttribute>().FirstOrDefault();
                if ((member != null && member.Value == text) || string.Equals(field.Name, text, StringComparison.OrdinalIgnoreCase))
                    return field.GetValue(null);
            }
            throw new SerializationException(string.Format(CultureInfo.InvariantCulture, "'{0}' is no value of {1}.", text, type.Name));
        }

        private static object toNode(object value)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value is decimal)
                return value;
            Type type = value.GetType();
            if (type.IsEnum)
            {
                FieldInfo field = type.GetField(value.ToString());
                EnumMemberAttribute member = field == null ? null : field.GetCustomAttributes(typeof(EnumMemberAttribute), false).OfType<EnumMemberAttribute>().FirstOrDefault();
                return member != null && member.Value != null ? member.Value : value.ToString();
            }

            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var map = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in dictionary)
                    map[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = toNode(entry.Value);
                return map;
            }

            var items = value as IEnumerable;
            if (items != null)
                return items.Cast<object>().Select(toNode).ToList();

            var node = new Dictionary<string, object>();
            foreach (KeyValuePair<string, PropertyInfo> property in members(type))
            {
                object memberValue = property.Value.GetValue(value, null);
                DataMemberAttribute member = property.Value.GetCustomAttributes(typeof(DataMemberAttribute), true).OfType<DataMemberAttribute>().FirstOrDefault();
                Type memberType = property.Value.PropertyType;
                object defaultValue = memberType.IsValueType && Nullable.GetUnderlyingType(memberType) == null ? Activator.CreateInstance(memberType) : null;
                if (member != null && !member.EmitDefaultValue && Equals(memberValue, defaultValue))
                    continue;
                node[property.Key] = toNode(memberValue);
            }
            return node;
        }
    }
}
