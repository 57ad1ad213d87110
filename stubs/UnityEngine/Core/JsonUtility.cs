// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// JSON for serializable objects, by the engine's serialization rules: public fields and [SerializeField]
    /// private fields, base class first then in declaration order; nested [Serializable] classes/structs,
    /// arrays and List&lt;T&gt;; enums as numbers. Missing keys leave fields as they are, unknown keys are ignored.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            }
            object target = Activator.CreateInstance(type, true);
            Populate(target, type, ParseObject(json));
            return target;
        }

        private static Dictionary<string, object> ParseObject(string json)
        {
            Dictionary<string, object> data = JsonReader.Parse(json) as Dictionary<string, object>;
            if (data == null)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            return data;
        }

        // ---- which fields are serialized -------------------------------------------------------

        internal static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(type.GetGenericArguments()[0]);
            }
            return IsSerializableElement(type);
        }

        private static bool IsSerializableElement(Type type)
        {
            if (type.IsPrimitive)
            {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if (type == typeof(string) || type.IsEnum || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type) || type.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
            {
                return true;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Serialized fields of a type, base class first, each class in declaration order.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> all = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(MonoBehaviour)
                && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                List<FieldInfo> declared = new List<FieldInfo>();
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (IsSerializedField(field))
                    {
                        declared.Add(field);
                    }
                }
                declared.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                all.InsertRange(0, declared);
            }
            fields = all.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        // ---- writing ------------------------------------------------------------------------

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            FieldInfo[] fields = depth < MaxDepth ? SerializedFields(type) : new FieldInfo[0];
            if (fields.Length == 0)
            {
                sb.Append("{}");
                return;
            }
            sb.Append('{');
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, obj == null ? null : fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string))
            {
                WriteString(sb, (string)value ?? string.Empty);
            }
            else if (type == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (type == typeof(float))
            {
                sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(double))
            {
                sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(char))
            {
                sb.Append((int)(char)value);
            }
            else if (type.IsEnum)
            {
                sb.Append(System.Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                sb.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                Object reference = value as Object;
                sb.Append("{\"instanceID\":").Append(reference != null ? reference.GetInstanceID() : 0).Append('}');
            }
            else if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = value as IList;
                if (list == null || list.Count == 0)
                {
                    sb.Append("[]");
                    return;
                }
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    NewLine(sb, pretty, depth + 1);
                    WriteValue(sb, list[i], element, pretty, depth + 1);
                }
                NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else
            {
                WriteObject(sb, value, type, pretty, depth);
            }
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty)
            {
                sb.Append('\n').Append(' ', depth * 4);
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- reading ------------------------------------------------------------------------

        private static void Populate(object target, Type type, Dictionary<string, object> data)
        {
            foreach (FieldInfo field in SerializedFields(type))
            {
                object value;
                if (!TryGetValue(data, field, out value))
                {
                    continue;
                }
                field.SetValue(target, Convert(value, field.FieldType, field.GetValue(target)));
            }
        }

        private static bool TryGetValue(Dictionary<string, object> data, FieldInfo field, out object value)
        {
            if (data.TryGetValue(field.Name, out value))
            {
                return true;
            }
            foreach (FormerlySerializedAsAttribute old in field.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
            {
                if (data.TryGetValue(old.oldName, out value))
                {
                    return true;
                }
            }
            return false;
        }

        private static object Convert(object value, Type type, object existing)
        {
            if (value == null)
            {
                return type.IsValueType ? existing : null;
            }
            if (type == typeof(string))
            {
                if (value is string s)
                {
                    return s;
                }
                return value is JsonNumber n ? n.Text : existing;
            }
            if (type == typeof(bool))
            {
                if (value is bool b)
                {
                    return b;
                }
                return value is JsonNumber n ? double.Parse(n.Text, CultureInfo.InvariantCulture) != 0.0 : existing;
            }
            if (type.IsEnum)
            {
                if (value is JsonNumber n)
                {
                    return Enum.ToObject(type, long.Parse(n.Text, CultureInfo.InvariantCulture));
                }
                if (value is string name)
                {
                    try
                    {
                        return Enum.Parse(type, name, true);
                    }
                    catch (ArgumentException)
                    {
                        return existing;
                    }
                }
                return existing;
            }
            if (type.IsPrimitive)
            {
                return value is JsonNumber n ? ParseNumber(n.Text, type) : existing;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return existing;
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                List<object> items = value as List<object>;
                if (items == null)
                {
                    return existing;
                }
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = type.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    object defaultElement = element.IsValueType ? Activator.CreateInstance(element) : null;
                    object item = Convert(items[i], element, defaultElement);
                    if (type.IsArray)
                    {
                        list[i] = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
            Dictionary<string, object> data = value as Dictionary<string, object>;
            if (data == null)
            {
                return existing;
            }
            object target = existing ?? Activator.CreateInstance(type, true);
            Populate(target, type, data);
            return target;
        }

        private static object ParseNumber(string text, Type type)
        {
            if (type == typeof(float))
            {
                return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (type == typeof(double))
            {
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            long whole;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
            {
                return type == typeof(char) ? (object)(char)whole : System.Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
            }
            ulong big;
            if (ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out big))
            {
                return System.Convert.ChangeType(big, type, CultureInfo.InvariantCulture);
            }
            double real = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(Math.Truncate(real), type, CultureInfo.InvariantCulture);
        }
    }
}
