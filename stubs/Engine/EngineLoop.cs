// Stand-in for the engine's player loop (stand-in-only EngineLoop API) and game Time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// This advances only by the unscaled deltaTime passed to Frame, while Unity reads the real
        /// clock.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        internal static int frameCount { get; set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<Object> pendingDestroys = new List<Object>();

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static List<GameObject> SceneObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in objects) if (!go.destroyed && !go.IsAsset) list.Add(go);
            return list;
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in SceneObjects())
                foreach (var c in go.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        public static void Frame(float deltaTime = 1f / 30f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            objects.RemoveAll(g => g.destroyed);
            Input.BeginFrame();

            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var action); n--)
            {
                try { action(); } catch (Exception e) { Debug.LogException(e); }
            }
            for (bool again = true; again;)
            {
                again = false;
                foreach (var mb in Behaviours())
                    if (mb.Running && !mb.started) { Lifecycle.RunStart(mb); again = true; }
            }
            // No FixedUpdate step runs in this loop, while Unity also calls FixedUpdate on a fixed
            // timestep.
            foreach (var mb in Behaviours()) if (mb.Running && mb.started) Lifecycle.Call(mb, "Update");
            Coroutines.Run(false);
            foreach (var mb in Behaviours()) if (mb.Running && mb.started) Lifecycle.Call(mb, "LateUpdate");
            Coroutines.Run(true);

            var destroys = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            foreach (var d in destroys) DestroyNow(d);
            Input.EndFrame();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float deltaTime = 0.05f)
        {
            for (float spent = 0f; !condition() && spent <= maxSeconds; spent += deltaTime)
            {
                Frame(deltaTime);
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        public static void RunFor(float seconds, float deltaTime = 0.05f)
        {
            for (float spent = 0f; spent < seconds - deltaTime * 0.001f; spent += deltaTime)
            {
                Frame(deltaTime);
                System.Threading.Thread.Sleep(1);
            }
        }

        public static void Post(Action action) { posted.Enqueue(action); }

        // Stand-in only: counts the resets, so work begun before one can tell it belongs to an ended run.
        public static int Generation { get; private set; }

        public static void Reset()
        {
            Generation++;
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parentT == null) DestroyNow(go);
            objects.Clear();
            pendingDestroys.Clear();
            Coroutines.running.Clear();
            while (posted.TryDequeue(out _)) { }
            Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Application.openedURLs.Clear();
            Application.quitRequested = false;
            Input.Clear();
        }

        public static void Pause(bool paused)
        {
            foreach (var mb in Behaviours()) if (mb.awoken && mb.go.activeInHierarchy) Lifecycle.Call(mb, "OnApplicationPause", paused);
        }

        public static void Quit()
        {
            foreach (var mb in Behaviours()) if (mb.awoken && mb.go.activeInHierarchy) Lifecycle.Call(mb, "OnApplicationQuit");
        }

        internal static void QueueDestroy(Object obj) { pendingDestroys.Add(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                var stack = new Stack<Transform>();
                stack.Push(go.transform);
                while (stack.Count > 0)
                {
                    var t = stack.Pop();
                    all.Add(t.gameObject);
                    foreach (var ch in t.children) stack.Push(ch);
                }
                foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Lifecycle.Call(mb, "OnDisable"); }
                foreach (var g in all)
                    foreach (var c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb) Lifecycle.Destroyed(mb);
                        c.destroyed = true;
                    }
                go.transform.parentT?.children.Remove(go.transform);
                foreach (var g in all) g.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c is MonoBehaviour mb) Lifecycle.Destroyed(mb);
                c.destroyed = true;
                c.go?.components.Remove(c);
            }
            else obj.destroyed = true;
        }
    }
}
