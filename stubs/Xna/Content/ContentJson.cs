// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Content): written from the game's calls; nothing here is XNA's own code.
// XNA read the game's own types from .xnb files written by its reflective serializer; this
// stand-in reads them from JSON with the same member rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads and writes the game's content types as JSON, following the content attributes:
    /// public fields and public get/set properties, non-public fields/properties marked
    /// [ContentSerializer]; [ContentSerializerIgnore] members skipped. The stand-in's own math
    /// types are read through their public fields (or, having none, their public get/set
    /// properties). An object reached through a [ContentSerializer(SharedResource = true)]
    /// member is written once with "$id" and referenced elsewhere as {"$ref": id}; a value
    /// whose type differs from the member's carries "$type" (full type name).
    /// </summary>
    public static class ContentJson
    {
        private sealed class Member
        {
            public string Name;
            public Type Type;
            public bool Shared;
            public FieldInfo Field;
            public PropertyInfo Property;

            public object Get(object target) { return Field != null ? Field.GetValue(target) : Property.GetValue(target); }

            public void Set(object target, object value)
            {
                if (Field != null)
                    Field.SetValue(target, value);
                else
                    Property.SetValue(target, value);
            }
        }

        private static readonly Dictionary<Type, List<Member>> members = new Dictionary<Type, List<Member>>();

        /// <summary>Serialises a value with the content rules (indented JSON).</summary>
        public static string Write(object value)
        {
            HashSet<object> shared = new HashSet<object>(ReferenceEqualityComparer.Instance);
            Collect(value, shared, false);
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                    WriteValue(writer, value, value == null ? typeof(object) : value.GetType(), shared, new Dictionary<object, int>(ReferenceEqualityComparer.Instance));
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>Reads a value of a type from JSON.</summary>
        internal static object Read(Type type, string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
                return ReadValue(type, document.RootElement, new Dictionary<int, object>());
        }

        private static List<Member> GetMembers(Type type)
        {
            lock (members)
            {
                List<Member> list;
                if (members.TryGetValue(type, out list))
                    return list;
                list = new List<Member>();
                HashSet<string> names = new HashSet<string>();
                bool standIn = type.Assembly == typeof(ContentJson).Assembly;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    chain.Insert(0, t);
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (Type t in chain)
                {
                    foreach (FieldInfo field in t.GetFields(flags))
                    {
                        ContentSerializerAttribute attribute = field.GetCustomAttribute<ContentSerializerAttribute>();
                        bool take = standIn ? field.IsPublic : (field.IsPublic && !field.IsInitOnly) || attribute != null;
                        if (take && !field.IsDefined(typeof(ContentSerializerIgnoreAttribute)) && names.Add(field.Name))
                            list.Add(new Member { Name = field.Name, Type = field.FieldType, Shared = attribute != null && attribute.SharedResource, Field = field });
                    }
                }
                if (standIn && list.Count > 0)
                {
                    members.Add(type, list);
                    return list;
                }
                foreach (Type t in chain)
                {
                    foreach (PropertyInfo property in t.GetProperties(flags))
                    {
                        if (property.GetIndexParameters().Length > 0 || property.GetMethod == null || property.SetMethod == null)
                            continue;
                        ContentSerializerAttribute attribute = property.GetCustomAttribute<ContentSerializerAttribute>();
                        bool take = (property.GetMethod.IsPublic && property.SetMethod.IsPublic) || (attribute != null && !standIn);
                        if (take && !property.IsDefined(typeof(ContentSerializerIgnoreAttribute)) && names.Add(property.Name))
                            list.Add(new Member { Name = property.Name, Type = property.PropertyType, Shared = attribute != null && attribute.SharedResource, Property = property });
                    }
                }
                members.Add(type, list);
                return list;
            }
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
                return type.GetElementType();
            foreach (Type i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                    return i.GetGenericArguments()[0];
            return typeof(object);
        }

        private static Type[] DictionaryTypes(Type type)
        {
            foreach (Type i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                    return i.GetGenericArguments();
            return new Type[] { typeof(object), typeof(object) };
        }

        private static object Create(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            throw new ContentLoadException("Unknown type " + name);
        }

        private static object ReadValue(Type type, JsonElement element, Dictionary<int, object> ids)
        {
            if (element.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type.IsEnum)
                return element.ValueKind == JsonValueKind.String ? Enum.Parse(type, element.GetString()) : Enum.ToObject(type, element.GetInt64());
            if (type == typeof(string))
                return element.GetString();
            if (type == typeof(char))
                return element.GetString()[0];
            if (type == typeof(bool))
                return element.GetBoolean();
            if (IsPlain(type))
            {
                if (element.ValueKind == JsonValueKind.String)
                    return Convert.ChangeType(double.Parse(element.GetString(), CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                if (type == typeof(float))
                    return element.GetSingle();
                if (type == typeof(double))
                    return element.GetDouble();
                if (type == typeof(ulong))
                    return element.GetUInt64();
                return Convert.ChangeType(element.GetDecimal(), type, CultureInfo.InvariantCulture);
            }

            if (element.ValueKind == JsonValueKind.Object)
            {
                JsonElement special;
                if (element.TryGetProperty("$ref", out special))
                    return ids[special.GetInt32()];
                if (element.TryGetProperty("$type", out special))
                    type = FindType(special.GetString());
            }

            if (type.IsArray)
            {
                Type itemType = type.GetElementType();
                Array array = Array.CreateInstance(itemType, element.GetArrayLength());
                int index = 0;
                foreach (JsonElement item in element.EnumerateArray())
                    array.SetValue(ReadValue(itemType, item, ids), index++);
                return array;
            }

            object result = Create(type);
            JsonElement id;
            if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("$id", out id))
                ids[id.GetInt32()] = result;

            if (result is IDictionary)
            {
                Type[] pair = DictionaryTypes(type);
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    if (property.Name.StartsWith("$"))
                        continue;
                    object key = pair[0].IsEnum ? Enum.Parse(pair[0], property.Name) : Convert.ChangeType(property.Name, pair[0], CultureInfo.InvariantCulture);
                    ((IDictionary)result)[key] = ReadValue(pair[1], property.Value, ids);
                }
                return result;
            }
            if (result is IList)
            {
                Type itemType = ElementType(type);
                JsonElement items = element;
                if (element.ValueKind == JsonValueKind.Object)
                    items = element.GetProperty("$items");
                foreach (JsonElement item in items.EnumerateArray())
                    ((IList)result).Add(ReadValue(itemType, item, ids));
                return result;
            }

            foreach (Member member in GetMembers(type))
            {
                JsonElement value;
                if (element.TryGetProperty(member.Name, out value))
                    member.Set(result, ReadValue(member.Type, value, ids));
            }
            return result;
        }

        private static void Collect(object value, HashSet<object> shared, bool viaShared)
        {
            if (value == null || IsPlain(value.GetType()))
                return;
            if (viaShared && !value.GetType().IsValueType && !shared.Add(value))
                return;
            if (value is IDictionary)
            {
                foreach (object item in ((IDictionary)value).Values)
                    Collect(item, shared, viaShared);
                return;
            }
            if (value is IList)
            {
                foreach (object item in (IList)value)
                    Collect(item, shared, viaShared);
                return;
            }
            foreach (Member member in GetMembers(value.GetType()))
                Collect(member.Get(value), shared, member.Shared);
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type declared, HashSet<object> shared, Dictionary<object, int> written)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            Type type = value.GetType();
            if (type.IsEnum || value is string || value is char)
                writer.WriteStringValue(value.ToString());
            else if (value is bool)
                writer.WriteBooleanValue((bool)value);
            else if (value is float || value is double)
            {
                double number = Convert.ToDouble(value);
                if (double.IsFinite(number))
                {
                    if (value is float)
                        writer.WriteNumberValue((float)value);
                    else
                        writer.WriteNumberValue(number);
                }
                else
                    writer.WriteStringValue(number.ToString(CultureInfo.InvariantCulture));
            }
            else if (IsPlain(type))
                writer.WriteNumberValue(Convert.ToDecimal(value));
            else if (!type.IsValueType && written.ContainsKey(value))
            {
                writer.WriteStartObject();
                writer.WriteNumber("$ref", written[value]);
                writer.WriteEndObject();
            }
            else if (type.IsArray || (value is IList && !shared.Contains(value) && type == declared))
                WriteItems(writer, (IList)value, shared, written);
            else
            {
                writer.WriteStartObject();
                if (type != declared && type != Nullable.GetUnderlyingType(declared))
                    writer.WriteString("$type", type.FullName);
                if (shared.Contains(value))
                {
                    written.Add(value, written.Count + 1);
                    writer.WriteNumber("$id", written[value]);
                }
                if (value is IDictionary)
                {
                    Type valueType = DictionaryTypes(type)[1];
                    foreach (DictionaryEntry entry in (IDictionary)value)
                    {
                        writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        WriteValue(writer, entry.Value, valueType, shared, written);
                    }
                }
                else if (value is IList)
                {
                    writer.WritePropertyName("$items");
                    WriteItems(writer, (IList)value, shared, written);
                }
                else
                {
                    foreach (Member member in GetMembers(type))
                    {
                        writer.WritePropertyName(member.Name);
                        WriteValue(writer, member.Get(value), member.Type, shared, written);
                    }
                }
                writer.WriteEndObject();
            }
        }

        private static void WriteItems(Utf8JsonWriter writer, IList items, HashSet<object> shared, Dictionary<object, int> written)
        {
            writer.WriteStartArray();
            Type itemType = ElementType(items.GetType());
            foreach (object item in items)
                WriteValue(writer, item, itemType, shared, written);
            writer.WriteEndArray();
        }
    }
}
