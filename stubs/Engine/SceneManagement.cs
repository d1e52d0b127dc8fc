// Stand-in for the engine's scene loading: SceneManager, Scene, AsyncOperation and [RuntimeInitializeOnLoadMethod] calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// A fixed 0.9 until the load runs; Unity reports rising progress while loading and holds
        /// at 0.9 only while activation waits.
        /// </summary>
        public float progress { get { return done ? 1f : 0.9f; } }
        public bool allowSceneActivation { get; set; } = true;
    }

    // Assemblies holding game scripts: those loaded or lying next to the app that reference the engine.
    internal static class ScriptAssemblies
    {
        static bool scanned;

        internal static IEnumerable<Assembly> All()
        {
            if (!scanned)
            {
                scanned = true;
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        var name = AssemblyName.GetAssemblyName(file);
                        if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name.Name)) continue;
                        using (var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(file)))
                        {
                            var md = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
                            if (md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == "UnityEngine"))
                                Assembly.Load(name);
                        }
                    }
                    catch (Exception) { }
                }
            }
            var engine = typeof(Object).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a == engine || a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"));
        }

        internal static IEnumerable<Type> Types()
        {
            foreach (var a in All())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types) yield return t;
            }
        }

        internal static Type FindType(string fullName)
        {
            foreach (var a in All()) { var t = a.GetType(fullName); if (t != null) return t; }
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static bool initialized;
        static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(int sceneBuildIndex) { LoadAsync(null, sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { LoadAsync(sceneName, -1, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadAsync(null, sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadAsync(sceneName, -1, LoadSceneMode.Single); }

        // The load happens on the next frame (once allowSceneActivation is true).
        internal static AsyncOperation LoadAsync(string name, int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Action attempt = null;
            attempt = () =>
            {
                if (!op.allowSceneActivation) { EngineLoop.Post(attempt); return; }
                Load(name, index, mode);
                op.done = true;
            };
            EngineLoop.Post(attempt);
            return op;
        }

        static void Load(string name, int index, LoadSceneMode mode)
        {
            var scenesEnum = ScriptAssemblies.Types().FirstOrDefault(t => t.IsEnum && t.Name == "Scenes");
            // Names and indices are matched only through a game enum named Scenes rather than
            // build settings; a scene unknown to both still loads here, with buildIndex -1 or the
            // index as name, where Unity logs an error and loads nothing.
            if (scenesEnum != null && name == null && Enum.IsDefined(scenesEnum, index)) name = Enum.GetName(scenesEnum, index);
            if (scenesEnum != null && index < 0 && name != null && Enum.GetNames(scenesEnum).Contains(name)) index = (int)Enum.Parse(scenesEnum, name);
            if (mode == LoadSceneMode.Single)
                foreach (var go in EngineLoop.SceneObjects())
                    if (go.transform.parent == null && !go.dontDestroyOnLoad) EngineLoop.DestroyNow(go);
            if (!initialized)
            {
                initialized = true;
                var methods = ScriptAssemblies.Types().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)).ToList();
                // Only these two load types run, both on the first scene load after old objects
                // are destroyed and before sceneLoaded; Unity runs BeforeSceneLoad before the
                // first scene and AfterSceneLoad after its objects have woken.
                foreach (var when in new[] { RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad })
                    foreach (var m in methods)
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == when)
                        {
                            try { m.Invoke(null, null); }
                            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                        }
            }
            var scene = new Scene { buildIndex = index, name = name ?? index.ToString() };
            if (mode == LoadSceneMode.Single) active = scene;
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
