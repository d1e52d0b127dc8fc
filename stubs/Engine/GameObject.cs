// Stand-in for the engine's GameObject: name, active state, components and lookups.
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
        internal int placeholderDepth;     // nesting level of a blank placeholder (0: not one)
        internal bool blank;               // art made by the stand-in (bundle prefab or placeholder)

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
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
        internal Component AddComponent(Type type)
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

        /// <summary>
        /// On blank art, a missing engine component is added and returned in this stub, while
        /// Unity's GetComponent never adds one and gives null when none is attached.
        /// </summary>
        public T GetComponent<T>() { return (T)(object)(GetComponent(typeof(T)) ?? BlankWidget(typeof(T))); }

        // Blank art answers for the engine widgets its designed layout would carry.
        Component BlankWidget(Type type)
        {
            if ((!blank && placeholderDepth == 0) || type.Assembly != typeof(GameObject).Assembly || !typeof(Component).IsAssignableFrom(type)) return null;
            type = Placeholders.Concrete(type);
            return type.IsAbstract ? null : AddComponent(type);
        }
        internal Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T GetComponentInChildren<T>() { var found = InChildren<T>(true); return found.Count > 0 ? found[0] : (T)(object)BlankWidget(typeof(T)); }
        public T[] GetComponentsInChildren<T>() { return InChildren<T>(false).ToArray(); }

        // Own components, then those of active children, depth first (prefabs count as active).
        List<T> InChildren<T>(bool first)
        {
            var found = new List<T>();
            var stack = new Stack<Transform>();
            stack.Push(tr);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (!t.gameObject.activeInHierarchy && !t.gameObject.IsAsset) continue;
                foreach (var c in t.gameObject.components)
                    if (c is T match && !c.destroyed) { found.Add(match); if (first) return found; }
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            return found;
        }

        public static GameObject Find(string name)
        {
            // Only whole names are compared in this stub, so a slash-separated path finds nothing
            // unless an object bears that exact name, while Unity's Find reads slashes as a path
            // through the hierarchy.
            foreach (var go in EngineLoop.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
