// Stand-in for the engine's MonoBehaviour: script messages called by reflection in the engine's order, and coroutine starts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, onEnabled, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal bool Running { get { return onEnabled && !destroyed; } }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Lifecycle.FindMethod(GetType(), methodName, value == null ? 1 : 0);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Coroutines.Start(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.ToArray()) if (c.root == routine) c.Stop(); }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }
    }

    // Calls the private script messages, cached per type, and keeps each behaviour's Awake/OnEnable/Start state.
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name, parameters), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == name && candidate.GetParameters().Length == parameters) { m = candidate; break; }
                cache[(type, name, parameters)] = m;
                return m;
            }
        }

        internal static object Call(MonoBehaviour mb, string message, object arg = null)
        {
            var m = FindMethod(mb.GetType(), message, message == "OnApplicationPause" ? 1 : 0);
            if (m == null) return null;
            try { return m.Invoke(mb, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        static bool ShouldRun(MonoBehaviour mb) { return !mb.destroyed && mb.go != null && mb.go.activeInHierarchy; }

        internal static void Added(MonoBehaviour mb) { Sync(mb); }

        // Brings every behaviour under go in line with its active state (Awake, OnEnable, OnDisable).
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.destroyed) return;
            var stack = new Stack<Transform>();
            stack.Push(go.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                foreach (var c in t.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb) Sync(mb);
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        static void Sync(MonoBehaviour mb)
        {
            if (ShouldRun(mb))
            {
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                if (ShouldRun(mb) && mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Call(mb, "OnEnable"); }
            }
            else
            {
                mb.StopAllCoroutines();
                if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !ShouldRun(mb)) return;
            if (mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Call(mb, "OnEnable"); }
            else if (!mb.enabled && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static void RunStart(MonoBehaviour mb)
        {
            mb.started = true;
            if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
        }

        internal static void Destroyed(MonoBehaviour mb)
        {
            if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
            mb.StopAllCoroutines();
            if (mb.awoken) Call(mb, "OnDestroy");
        }
    }
}
