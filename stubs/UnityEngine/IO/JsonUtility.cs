// Stand-in for Unity's JsonUtility: Unity's serialization rules (public and [SerializeField] fields of [Serializable] types) over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

// [Serializable] and [NonSerialized] are Unity's rules here; .NET marks their flags obsolete for its own formatter.
#pragma warning disable SYSLIB0050

namespace UnityEngine {
    public static partial class JsonUtility {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || IsList(t)) return "{}";
            var sb = new StringBuilder();
            WriteObject(sb, obj, t, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type) {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = CreateInstance(type);
            Overwrite(json, target, type);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            Overwrite(json, objectToOverwrite, objectToOverwrite.GetType());
        }

        static void Overwrite(string json, object target, Type type) {
            JsonDocument doc;
            try {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            } catch (JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc) {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadFields(doc.RootElement, target, type, 0);
            }
        }

        // ---- which fields Unity serializes ----

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type) {
            lock (s_fields) {
                if (s_fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                bool unityType = type.Assembly == typeof(JsonUtility).Assembly && type.IsValueType;
                foreach (Type t in chain) {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
                        if (!unityType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializableFieldType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                FieldInfo[] result = list.ToArray();
                s_fields[type] = result;
                return result;
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        static bool IsSimple(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum;

        static bool IsSerializableComposite(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsArray || IsList(t) || t == typeof(decimal)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            if (t.IsGenericTypeDefinition) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static bool IsSerializableFieldType(Type t) {
            Type e = ElementType(t);
            if (e != null) {
                if (t.IsArray && t.GetArrayRank() != 1) return false;
                return IsSimple(e) || IsSerializableComposite(e);
            }
            return IsSimple(t) || IsSerializableComposite(t);
        }

        static object CreateInstance(Type t) {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int indent) {
            if (type == typeof(Rect)) {
                Rect r = (Rect)obj;
                obj = new RectJson { x = r.x, y = r.y, width = r.width, height = r.height };
                type = typeof(RectJson);
            }
            FieldInfo[] fields = SerializedFields(type);
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in fields) {
                if (!first) sb.Append(',');
                first = false;
                if (pretty) NewLine(sb, indent + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, indent + 1);
            }
            if (pretty && fields.Length > 0) NewLine(sb, indent);
            sb.Append('}');
        }

        struct RectJson {
            public float x, y, width, height;
        }

        static void NewLine(StringBuilder sb, int indent) {
            sb.Append('\n');
            sb.Append(' ', indent * 4);
        }

        static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int indent) {
            if (type == typeof(string)) { WriteString(sb, (string)value ?? ""); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (type == typeof(float)) { WriteFloat(sb, (float)value); return; }
            if (type == typeof(double)) { WriteDouble(sb, (double)value); return; }
            if (type == typeof(char)) { sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture)); return; }
            if (type.IsPrimitive) { sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            Type e = ElementType(type);
            if (e != null) {
                sb.Append('[');
                var items = value as IList;
                int n = items?.Count ?? 0;
                for (int i = 0; i < n; i++) {
                    if (i > 0) sb.Append(',');
                    if (pretty) NewLine(sb, indent + 1);
                    WriteValue(sb, items[i], e, pretty, indent + 1);
                }
                if (pretty && n > 0) NewLine(sb, indent);
                sb.Append(']');
                return;
            }
            // A composite: Unity never writes null, it writes the default object; nesting stops at its depth limit.
            if (indent > MaxDepth) { sb.Append("{}"); return; }
            if (value == null) value = CreateInstance(type);
            WriteObject(sb, value, type, pretty, indent);
        }

        static void WriteFloat(StringBuilder sb, float f) {
            if (float.IsNaN(f) || float.IsInfinity(f)) { sb.Append(f > 0 ? "Infinity" : f < 0 ? "-Infinity" : "NaN"); return; }
            string s = f.ToString("R", CultureInfo.InvariantCulture);
            sb.Append(s);
            if (s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) sb.Append(".0");
        }

        static void WriteDouble(StringBuilder sb, double d) {
            if (double.IsNaN(d) || double.IsInfinity(d)) { sb.Append(d > 0 ? "Infinity" : d < 0 ? "-Infinity" : "NaN"); return; }
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            sb.Append(s);
            if (s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) sb.Append(".0");
        }

        static void WriteString(StringBuilder sb, string s) {
            sb.Append('"');
            foreach (char c in s) {
                switch (c) {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- reading ----

        // Fills target's fields from obj; returns target (a new box for Rect).
        static object ReadFields(JsonElement obj, object target, Type type, int depth) {
            if (type == typeof(Rect)) {
                var r = (Rect)target;
                foreach (JsonProperty p in obj.EnumerateObject()) {
                    switch (p.Name) {
                        case "x": r.x = (float)ReadNumber(p.Value, r.x); break;
                        case "y": r.y = (float)ReadNumber(p.Value, r.y); break;
                        case "width": r.width = (float)ReadNumber(p.Value, r.width); break;
                        case "height": r.height = (float)ReadNumber(p.Value, r.height); break;
                    }
                }
                return r;
            }
            FieldInfo[] fields = SerializedFields(type);
            foreach (FieldInfo f in fields) {
                if (!obj.TryGetProperty(f.Name, out JsonElement value)) continue;
                object current = f.GetValue(target);
                f.SetValue(target, ReadValue(value, f.FieldType, current, depth + 1));
            }
            return target;
        }

        static double ReadNumber(JsonElement v, double fallback) {
            switch (v.ValueKind) {
                case JsonValueKind.Number: return v.GetDouble();
                case JsonValueKind.String:
                    string s = v.GetString();
                    if (s == "Infinity") return double.PositiveInfinity;
                    if (s == "-Infinity") return double.NegativeInfinity;
                    if (s == "NaN") return double.NaN;
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : fallback;
                case JsonValueKind.True: return 1;
                case JsonValueKind.False: return 0;
                default: return fallback;
            }
        }

        static object ReadValue(JsonElement v, Type type, object current, int depth) {
            if (type == typeof(string)) {
                switch (v.ValueKind) {
                    case JsonValueKind.String: return v.GetString();
                    case JsonValueKind.Null: return null;
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False: return v.GetRawText();
                    default: return current;
                }
            }
            if (type == typeof(bool)) {
                if (v.ValueKind == JsonValueKind.True) return true;
                if (v.ValueKind == JsonValueKind.False) return false;
                if (v.ValueKind == JsonValueKind.Number) return v.GetDouble() != 0;
                if (v.ValueKind == JsonValueKind.String && bool.TryParse(v.GetString(), out bool b)) return b;
                return current;
            }
            if (type.IsEnum) {
                if (v.ValueKind == JsonValueKind.String && Enum.TryParse(type, v.GetString(), true, out object named)) return named;
                double d = ReadNumber(v, double.NaN);
                return double.IsNaN(d) ? current : Enum.ToObject(type, (long)d);
            }
            if (type.IsPrimitive) {
                if (type == typeof(long) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out long l)) return l;
                if (type == typeof(ulong) && v.ValueKind == JsonValueKind.Number && v.TryGetUInt64(out ulong ul)) return ul;
                double d = ReadNumber(v, double.NaN);
                if (double.IsNaN(d) && type != typeof(float) && type != typeof(double)) return current;
                if (type == typeof(float)) return (float)d;
                if (type == typeof(double)) return d;
                if (type == typeof(char)) return (char)(int)d;
                return Convert.ChangeType(Math.Truncate(d), type, CultureInfo.InvariantCulture);
            }
            Type e = ElementType(type);
            if (e != null) {
                var items = new List<object>();
                if (v.ValueKind == JsonValueKind.Array) {
                    foreach (JsonElement item in v.EnumerateArray()) items.Add(ReadValue(item, e, IsSimple(e) ? Default(e) : null, depth + 1));
                } else if (v.ValueKind != JsonValueKind.Null) {
                    return current;
                }
                if (type.IsArray) {
                    Array arr = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object o in items) list.Add(o);
                return list;
            }
            // composite
            if (depth > MaxDepth) return current ?? CreateInstance(type);
            object target = current ?? CreateInstance(type);
            if (v.ValueKind == JsonValueKind.Object) target = ReadFields(v, target, type, depth);
            return target;
        }

        static object Default(Type t) => t == typeof(string) ? null : t.IsValueType ? Activator.CreateInstance(t) : null;
    }
}
