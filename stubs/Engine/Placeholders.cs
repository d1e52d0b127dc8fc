// Stand-in for the engine's serialized scene data: blank placeholders for null serialized fields of game components.
using System;
using System.Collections.Generic;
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

        internal static void Fill(Component c)
        {
            if (c.GetType().Assembly == Cloner.Engine) return;
            FillFields(c, c.gameObject, 0);
        }

        static void FillFields(object target, GameObject owner, int depth)
        {
            foreach (var f in Cloner.SerializedFields(target.GetType()))
            {
                var value = f.GetValue(target);
                if (value != null)
                {
                    if (depth < 8 && Cloner.IsSerializableClass(value.GetType())) FillFields(value, owner, depth + 1);
                    continue;
                }
                var blank = Blank(f.FieldType, f.Name, owner, depth);
                if (blank != null) f.SetValue(target, blank);
            }
        }

        static object Blank(Type t, string name, GameObject owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (Cloner.IsList(t) || t == typeof(AnimationCurve) || typeof(UnityEventBase).IsAssignableFrom(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (t.Assembly != Cloner.Engine) return null;
                if (concrete.TryGetValue(t, out var c)) t = c;
                if (t.IsAbstract || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
                if (t == typeof(GameObject)) return Child(owner, name);
                if (t == typeof(Transform)) return Child(owner, name).transform;
                if (t == typeof(RectTransform)) return Child(owner, name).MakeRect();
                if (typeof(Component).IsAssignableFrom(t)) return Child(owner, name).AddComponent(t);
                var asset = (Object)Activator.CreateInstance(t, true);
                asset.name = name;
                return asset;
            }
            if (Cloner.IsSerializableClass(t) && depth < 8)
            {
                var o = Cloner.New(t);
                FillFields(o, owner, depth + 1);
                return o;
            }
            return null;
        }

        static GameObject Child(GameObject owner, string name)
        {
            var g = new GameObject(name, true);
            g.transform.parentT = owner.transform;
            owner.transform.children.Add(g.transform);
            if (owner.transform is RectTransform) g.MakeRect();
            g.asset = false;
            return g;
        }
    }
}
