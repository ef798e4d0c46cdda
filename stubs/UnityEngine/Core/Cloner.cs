// Instantiate's copy: a GameObject hierarchy (components and their serialized fields, references inside the copy remapped) or an asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    internal static class Cloner {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? placement) {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            EngineHost.s_suppress++;
            try {
                copy = CloneTree(srcRoot, map);
                copy.name = srcRoot.name + "(Clone)";
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component c) CopyComponent(c, (Component)pair.Value, map);
                Transform t = copy.transform;
                if (placement.HasValue) {
                    t.SetParent(parent, false);
                    t.position = placement.Value.pos;
                    t.rotation = placement.Value.rot;
                } else if (parent != null) {
                    if (worldSpace) {
                        Transform src = srcRoot.transform;
                        Vector3 p = src.position, s = src.lossyScale;
                        Quaternion r = src.rotation;
                        t.SetParent(parent, false);
                        t.position = p;
                        t.rotation = r;
                        Vector3 ps = parent.lossyScale;
                        t.localScale = new Vector3(ps.x == 0 ? 0 : s.x / ps.x, ps.y == 0 ? 0 : s.y / ps.y, ps.z == 0 ? 0 : s.z / ps.z);
                    } else {
                        t.SetParent(parent, false);
                    }
                }
            } finally {
                EngineHost.s_suppress--;
            }
            EngineHost.SyncTree(copy.transform);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
            var go = new GameObject(src.name, src.transform.GetType());
            go.SetActiveSilently(src.activeSelf);
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            foreach (Component c in src.m_components) {
                if (c is Transform || c.m_destroyed) continue;
                Component nc = EngineHost.NewComponent(c.GetType(), go);
                go.m_components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.m_children) {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map) {
            if (src is Behaviour b) ((Behaviour)dst).SetEnabledSilently(b.enabled);
            Type stop = src is Transform ? typeof(Transform) : typeof(MonoBehaviour);
            for (Type t = src.GetType(); t != null && t != stop && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                CopyFields(t, src, dst, map, 0);
        }

        // Unity copies serialized fields only; the stand-ins' own types keep all their state.
        static void CopyFields(Type t, object src, object dst, Dictionary<object, object> map, int depth) {
            bool engine = IsEngineType(t);
            foreach (FieldInfo f in t.GetFields(Declared)) {
                if (f.IsLiteral || f.IsInitOnly && !engine) continue;
                if (!engine && (!IsSerialized(f) || !IsSerializableType(f.FieldType))) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
            }
        }

        internal static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins";

        internal static bool IsSerializableClass(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");

        // The field types Unity serializes: primitives, enums, strings, Unity's structs and objects, [Serializable] types, arrays and lists of them.
        internal static bool IsSerializableType(Type t) {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t)
                || t.Assembly == typeof(Object).Assembly && (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null);
        }

        internal static bool IsSerialized(FieldInfo f) {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false);
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth) {
            // A null field of a [Serializable] class type stays null in the copy here, while
            // Unity's serialization gives such a field a new instance of that class.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Delegate d) return CopyDelegate(d, map);
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || t.IsValueType) return v;
            // References are shared through map, so two fields pointing to one plain
            // [Serializable] object still point to one copy here, unlike Unity, which without
            // [SerializeReference] gives each field its own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (depth > 12) return v;
            if (v is Array arr) {
                Array a = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = a;
                for (int i = 0; i < arr.Length; i++) a.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return a;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>))) {
                object copy = Activator.CreateInstance(t);
                map[v] = copy;
                if (copy is IList list) foreach (object e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
                else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)copy)[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            if (IsSerializableClass(t) || IsEngineType(t)) {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                // Every field of a [Serializable] object is copied here, private and
                // [NonSerialized] ones included, unlike Unity, which copies only that object's
                // serialized fields.
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType) CopyAllFields(bt, v, copy, map, depth);
                return copy;
            }
            return v;
        }

        // A listener bound to an object of the copied hierarchy calls the copy (as Unity's persistent listeners do).
        static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map) {
            Delegate result = null;
            foreach (Delegate one in d.GetInvocationList()) {
                Delegate part = one;
                if (one.Target is Object o && map.TryGetValue(o, out object copy))
                    part = Delegate.CreateDelegate(one.GetType(), copy, one.Method);
                result = Delegate.Combine(result, part);
            }
            return result;
        }

        static void CopyAllFields(Type t, object src, object dst, Dictionary<object, object> map, int depth) {
            foreach (FieldInfo f in t.GetFields(Declared))
                if (!f.IsLiteral) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
        }

        // A copy of an asset (Material, Mesh, ScriptableObject ...): a new object with the same field values.
        static Object CloneAsset(Object original) {
            Type type = original.GetType();
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType) CopyAllFields(t, original, copy, map, 0);
            copy.NewInstanceId();
            copy.hideFlags = original.hideFlags;
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
