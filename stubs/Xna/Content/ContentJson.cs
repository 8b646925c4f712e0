// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Content): written from the game's calls; nothing here is XNA's own code.
// XNA read the game's own types from .xnb files written by its reflective serializer; this
// stand-in reads them from JSON with the same member rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads the game's content types from JSON, following the content attributes:
    /// public fields and public get/set properties, non-public fields/properties marked
    /// [ContentSerializer]; [ContentSerializerIgnore] members skipped. The stand-in's own math
    /// types are read through their public fields (or, having none, their public get/set
    /// properties). An object reached through a [ContentSerializer(SharedResource = true)]
    /// member is given once with "$id" and referenced elsewhere as {"$ref": id}; a value
    /// whose type differs from the member's carries "$type" (full type name).
    /// </summary>
    internal static class ContentJson
    {
        private sealed class Member
        {
            public string Name;
            public Type Type;
            public FieldInfo Field;
            public PropertyInfo Property;

            public void Set(object target, object value)
            {
                if (Field != null)
                    Field.SetValue(target, value);
                else
                    Property.SetValue(target, value);
            }
        }

        private static readonly Dictionary<Type, List<Member>> members = new Dictionary<Type, List<Member>>();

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
                            list.Add(new Member { Name = field.Name, Type = field.FieldType, Field = field });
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
                            list.Add(new Member { Name = property.Name, Type = property.PropertyType, Property = property });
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
    }
}
