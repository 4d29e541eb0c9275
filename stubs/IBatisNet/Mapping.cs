// Stand-in for iBATIS.NET's property access and result mapping: reads values out of parameter
// objects (Hashtable, DataRow, entity, plain value), and turns result rows into Hashtables,
// plain values or entities (columns matched to properties by name).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using IBatisNet.DataMapper.Exceptions;

namespace IBatisNet.DataMapper
{
    internal static class ObjectProbe
    {
        /// <summary>Values that stand for themselves: any name on them gives the value.</summary>
        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
                || type == typeof(Guid) || type == typeof(byte[]) || type == typeof(DBNull);
        }

        /// <summary>
        /// The value named name in obj. A Hashtable key that is missing gives null (looked up
        /// exactly, then ignoring case). A missing property of an entity is an error when strict,
        /// else null. A plain value stands for itself.
        /// </summary>
        public static object GetValue(object obj, string name, bool strict = true)
        {
            if (obj == null || obj is DBNull)
                return null;
            if (IsSimple(obj.GetType()))
                return obj;
            var dictionary = obj as IDictionary;
            if (dictionary != null)
            {
                if (dictionary.Contains(name))
                    return dictionary[name];
                foreach (DictionaryEntry entry in dictionary)
                    if (string.Equals(entry.Key as string, name, StringComparison.OrdinalIgnoreCase))
                        return entry.Value;
                return null;
            }
            var rowView = obj as DataRowView;
            if (rowView != null)
                obj = rowView.Row;
            var row = obj as DataRow;
            if (row != null)
                return row.Table.Columns.Contains(name) ? row[name] : null;
            PropertyInfo property = FindProperty(obj.GetType(), name);
            if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
                return property.GetValue(obj, null);
            FieldInfo field = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (field != null)
                return field.GetValue(obj);
            if (strict)
                throw new DataMapperException("There is no readable property named '" + name + "' in class '" + obj.GetType().FullName + "'.");
            return null;
        }

        public static bool HasProperty(object obj, string name)
        {
            if (obj == null || name == null)
                return false;
            var dictionary = obj as IDictionary;
            if (dictionary != null)
                return dictionary.Contains(name);
            var row = (obj as DataRowView)?.Row ?? obj as DataRow;
            if (row != null)
                return row.Table.Columns.Contains(name);
            return FindProperty(obj.GetType(), name) != null;
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            // Exact name, then ignoring case, then ignoring underscores too (KM_DM finds KmDm), as for result columns.
            return type.GetProperty(name, flags)
                ?? type.GetProperties(flags).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? type.GetProperties(flags).FirstOrDefault(p => string.Equals(p.Name.Replace("_", ""), name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
        }
    }

    internal static class ResultMapper
    {
        private static readonly Dictionary<string, Type> aliases = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "Hashtable", typeof(Hashtable) }, { "string", typeof(string) }, { "int", typeof(int) }, { "decimal", typeof(decimal) }
        };

        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> columnProperties =
            new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// A resultClass: a short alias (Hashtable, string, int, decimal), an alias from the statement
        /// files' &lt;typeAlias&gt;, or "Namespace.Type, Assembly". Null for none.
        /// </summary>
        public static Type ResolveType(string name, IDictionary<string, string> fileAliases)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            name = name.Trim();
            string aliased;
            if (fileAliases != null && fileAliases.TryGetValue(name, out aliased))
                name = aliased;
            Type type;
            if (aliases.TryGetValue(name, out type))
                return type;
            type = Type.GetType(name, false);
            if (type != null)
                return type;
            string typeName = name.Split(',')[0].Trim();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                    return type;
            }
            throw new DataMapperException("Could not load the resultClass '" + name + "'.");
        }

        /// <summary>
        /// One row as type: a dictionary of all columns; a plain value from the first column; an
        /// entity with each column put into the property of that name (case and underscores
        /// ignored; columns without a property are skipped). With no type, a one-column row gives
        /// its value and a wider row a Hashtable.
        /// </summary>
        public static object MapRow(IDataRecord record, Type type)
        {
            if (type == null)
                type = record.FieldCount == 1 ? typeof(object) : typeof(Hashtable);
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var dictionary = type.IsInterface || type.IsAbstract ? new Hashtable() : (IDictionary)Activator.CreateInstance(type);
                for (int i = 0; i < record.FieldCount; i++)
                    dictionary[record.GetName(i)] = Value(record, i);
                return dictionary;
            }
            if (type == typeof(object) || ObjectProbe.IsSimple(type))
                return ConvertValue(Value(record, 0), type);

            object entity = Activator.CreateInstance(type, true);
            var properties = columnProperties.GetOrAdd(type, PropertiesByColumn);
            for (int i = 0; i < record.FieldCount; i++)
            {
                PropertyInfo property;
                if (!properties.TryGetValue(record.GetName(i), out property)
                    && !properties.TryGetValue(record.GetName(i).Replace("_", ""), out property))
                    continue;
                try
                {
                    property.SetValue(entity, ConvertValue(Value(record, i), property.PropertyType), null);
                }
                catch (Exception e)
                {
                    throw new DataMapperException("Column '" + record.GetName(i) + "' does not fit " + type.Name + "." + property.Name + ": " + e.Message, e);
                }
            }
            return entity;
        }

        private static Dictionary<string, PropertyInfo> PropertiesByColumn(Type type)
        {
            var map = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            var writable = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToList();
            foreach (var property in writable)
                map[property.Name.Replace("_", "")] = property;
            foreach (var property in writable)
                map[property.Name] = property;
            return map;
        }

        private static object Value(IDataRecord record, int i)
        {
            object value = record.GetValue(i);
            return value is DBNull ? null : value;
        }

        /// <summary>A value as type: null gives null or the type's default; numbers, text, dates, booleans, enums and Guids convert.</summary>
        public static object ConvertValue(object value, Type type)
        {
            if (type == null || type == typeof(object))
                return value is DBNull ? null : value;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            var text = value as string;
            if (target == typeof(string))
                return value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target.IsEnum)
                return text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (target == typeof(Guid))
                return text != null ? new Guid(text) : new Guid((byte[])value);
            if (target == typeof(bool) && text != null)
            {
                long number;
                return long.TryParse(text, out number) ? number != 0 : bool.Parse(text);
            }
            if (target == typeof(DateTime) && text != null)
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (text != null && text.Length == 0 && target.IsPrimitive)
                return Activator.CreateInstance(target);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
