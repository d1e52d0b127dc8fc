// Stand-in for the engine's GameObject: name, tag, active state, components and lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeFlag = true;
        internal bool asset;               // prefab / under construction: no lifecycle runs
        internal bool dontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            tr = new Transform();
            Attach(tr);
            EngineLoop.Register(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            if (c is Transform t) { tr = t; if (components.Count > 0 && components[0] is Transform) { components[0] = t; return; } components.Insert(0, t); return; }
            components.Add(c);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return tr; } }
        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy { get { return activeFlag && !destroyed && (tr.parentT == null ? !asset : !asset && tr.parentT.gameObject.activeInHierarchy); } }
        internal bool IsAsset { get { for (var t = tr; t != null; t = t.parentT) if (t.gameObject.asset) return true; return false; } }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            Lifecycle.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return tr;
            if (type == typeof(RectTransform)) return MakeRect();
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Placeholders.Fill(c);
            if (c is MonoBehaviour mb) Lifecycle.Added(mb);
            return c;
        }

        internal RectTransform MakeRect()
        {
            if (tr is RectTransform r) return r;
            r = new RectTransform();
            r.CopyFrom(tr);
            var old = tr;
            r.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = r;
            r.children.AddRange(old.children);
            foreach (var ch in r.children) ch.parentT = r;
            Attach(r);
            old.destroyed = true;
            return r;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) { var a = Collect<T>(this, true, includeInactive, true); return a.Length > 0 ? a[0] : default(T); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(this, true, includeInactive, false); }

        static T[] Collect<T>(GameObject go, bool deep, bool includeInactive, bool first)
        {
            var found = Collect(go, typeof(T), deep, includeInactive, first);
            var result = new T[found.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)(object)found[i];
            return result;
        }

        static List<Component> Collect(GameObject go, Type type, bool deep, bool includeInactive, bool first)
        {
            var found = new List<Component>();
            var stack = new Stack<Transform>();
            stack.Push(go.tr);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                var g = t.gameObject;
                if (deep && !includeInactive && !g.activeInHierarchy && !g.IsAsset) continue;
                foreach (var c in g.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) { found.Add(c); if (first) return found; }
                if (!deep) break;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            return found;
        }

        public static GameObject Find(string name)
        {
            foreach (var go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    var path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (go.tr.parentT != null || go.name != path.Substring(0, slash)) continue;
                    var t = go.tr.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else if (go.name == name) return go;
            }
            return null;
        }
    }
}
