// Stand-in for the engine's Instantiate: copies a GameObject hierarchy with its components' serialized fields, remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static readonly Assembly Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject go) return CloneGameObject(go, map);
            if (original is Component c) { CloneGameObject(c.gameObject, map); return map[c]; }
            return original.CloneAsset();
        }

        static GameObject CloneGameObject(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            var built = new List<GameObject>();
            var root = Build(src, null, map, pairs, built);
            root.name = src.name + "(Clone)";
            foreach (var p in pairs) CopyFields(p.from, p.to, map);
            foreach (var p in pairs) Placeholders.Fill(p.to);
            foreach (var g in built) g.asset = false;
            Lifecycle.Refresh(root);
            return root;
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs, List<GameObject> built)
        {
            var go = new GameObject(src.name, true) { activeFlag = src.activeFlag, placeholderDepth = src.placeholderDepth, blank = src.blank };
            built.Add(go);
            if (src.transform is RectTransform) go.MakeRect();
            go.transform.CopyFrom(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) { go.transform.parentT = parent; parent.children.Add(go.transform); }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var ch in src.transform.children)
                if (!ch.gameObject.destroyed) Build(ch.gameObject, go.transform, map, pairs, built);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                // The copy gets a fresh event with no listeners in this stub, while Unity's copy
                // keeps the listeners set up in the Inspector and drops only those added at
                // runtime.
                case UnityEventBase _: return Activator.CreateInstance(value.GetType());
                case AnimationCurve curve: return new AnimationCurve((Keyframe[])curve.keys.Clone());
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    return copy;
            }
            var t = value.GetType();
            if (t.IsValueType) return value;
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth));
                return list;
            }
            if (IsSerializableClass(t))
            {
                if (depth >= 10) return null;
                var copy = New(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == Engine) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (IsList(t)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !(t.Namespace ?? "").StartsWith("System");
            return IsSerializableClass(t);
        }

        // Fields the engine would serialize: every field of engine types except [NonSerialized] bookkeeping;
        // for game types public or [SerializeField] instance fields of serializable types.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                        if (t.Assembly == Engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType)))
                            list.Add(f);
                    }
                return fieldCache[type] = list.ToArray();
            }
        }
    }
}
