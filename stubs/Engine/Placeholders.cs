// Stand-in for the engine's serialized scene data: blank placeholders for null serialized fields of game components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class Placeholders
    {
        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
        {
            { typeof(Texture), typeof(Texture2D) },
            { typeof(Graphic), typeof(Image) },
            { typeof(MaskableGraphic), typeof(Image) },
            { typeof(Selectable), typeof(Button) },
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
        };

        /// <summary>
        /// This limit counts levels of placeholder GameObjects made by Blank, not class nesting;
        /// Unity's serializer has no such GameObject limit and cuts nested serializable classes off
        /// at depth 10.
        /// </summary>
        const int MaxDepth = 4;

        internal static Type Concrete(Type t) { return concrete.TryGetValue(t, out var c) ? c : t; }

        internal static void Fill(Component c)
        {
            if (c.GetType().Assembly == Cloner.Engine) return;
            FillFields(c, c.gameObject, new HashSet<Type>());
        }

        // 'open' holds the plain classes being filled further up, so a class never nests itself.
        static void FillFields(object target, GameObject owner, HashSet<Type> open)
        {
            open.Add(target.GetType());
            foreach (var f in Cloner.SerializedFields(target.GetType()))
            {
                var value = f.GetValue(target);
                if (value == null) value = Blank(f, owner, open);
                else if (Cloner.IsSerializableClass(value.GetType()) && !open.Contains(value.GetType())) FillFields(value, owner, open);
                if (value != null) f.SetValue(target, value);
            }
            open.Remove(target.GetType());
        }

        static object Blank(FieldInfo f, GameObject owner, HashSet<Type> open)
        {
            var t = f.FieldType;
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (Cloner.IsList(t) || t == typeof(AnimationCurve) || typeof(UnityEventBase).IsAssignableFrom(t)) return Activator.CreateInstance(t);
            // Unity leaves an unassigned Object reference null; here engine types, prefab-named
            // fields and game components that are neither already on the owner or an ancestor nor
            // held by a static field get a blank asset, GameObject or component.
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (concrete.TryGetValue(t, out var c)) t = c;
                if (t.IsAbstract || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
                bool game = t.Assembly != Cloner.Engine, component = typeof(Component).IsAssignableFrom(t);
                bool prefab = (component || t == typeof(GameObject)) && f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                if (game && !prefab && (!component || BackReference(t, owner) || Singleton(t))) return null;
                if ((game || prefab) && (f.IsDefined(typeof(HideInInspector), true) || Depth(owner) >= MaxDepth)) return null;
                if (!component && t != typeof(GameObject))
                {
                    var asset = (Object)Activator.CreateInstance(t, true);
                    asset.name = f.Name;
                    return asset;
                }
                var g = prefab ? Prefab(owner, f.Name) : Child(owner, f.Name);
                if (t == typeof(GameObject)) return g;
                if (t == typeof(Transform)) return g.transform;
                if (t == typeof(RectTransform)) return g.MakeRect();
                return g.AddComponent(t);
            }
            // Unity also fills a null serializable class field with a new instance, but cuts a
            // class nesting its own type off at depth 10; here 'open' stops it at the first
            // repeat, leaving that field null.
            if (Cloner.IsSerializableClass(t) && !open.Contains(t))
            {
                var o = Cloner.New(t);
                FillFields(o, owner, open);
                return o;
            }
            return null;
        }

        // The type (or a base/derived game type) is already on the owner or an ancestor: the field points back up.
        static bool BackReference(Type t, GameObject owner)
        {
            for (var tr = owner.transform; tr != null; tr = tr.parentT)
                foreach (var c in tr.gameObject.components)
                    if (!c.destroyed && (t.IsInstanceOfType(c) || (c.GetType().Assembly != Cloner.Engine && c.GetType().IsAssignableFrom(t)))) return true;
            return false;
        }

        // A manager holding its own instance in a static field is found or wired by the game.
        static bool Singleton(Type t)
        {
            for (var b = t; b != null && b.Assembly != Cloner.Engine; b = b.BaseType)
                foreach (var s in b.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (s.FieldType.Assembly != Cloner.Engine && typeof(Component).IsAssignableFrom(s.FieldType) && s.FieldType.IsAssignableFrom(t)) return true;
            return false;
        }

        static int Depth(GameObject owner)
        {
            for (var tr = owner.transform; tr != null; tr = tr.parentT)
                if (tr.gameObject.placeholderDepth > 0) return tr.gameObject.placeholderDepth;
            return 0;
        }

        // Not in the scene and inactive until instantiated, like a bundle prefab.
        static GameObject Prefab(GameObject owner, string name)
        {
            var g = new GameObject(name, true) { placeholderDepth = Depth(owner) + 1 };
            if (owner.transform is RectTransform) g.MakeRect();
            return g;
        }

        static GameObject Child(GameObject owner, string name)
        {
            var g = new GameObject(name, true) { placeholderDepth = Depth(owner) + 1 };
            g.transform.parentT = owner.transform;
            owner.transform.children.Add(g.transform);
            if (owner.transform is RectTransform) g.MakeRect();
            g.asset = false;
            return g;
        }
    }
}
