// Stand-in for the engine's asset bundles: a bundle is JSON {"assets": {"<name>": ["<component type>", ...]}} whose assets load as blank prefabs.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, string[]> assets = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        AssetBundle() { }

        // Null (with an error logged) when the bytes are not a bundle.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var doc = JsonDocument.Parse(binary))
                    foreach (var asset in doc.RootElement.GetProperty("assets").EnumerateObject())
                    {
                        var types = new List<string>();
                        foreach (var t in asset.Value.EnumerateArray()) types.Add(t.GetString());
                        bundle.assets[asset.Name] = types.ToArray();
                    }
                return bundle;
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is KeyNotFoundException || e is ArgumentException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
        }

        GameObject Prefab(string assetName)
        {
            if (prefabs.TryGetValue(assetName, out var go) && go != null) return go;
            if (!assets.TryGetValue(assetName, out var types)) return null;
            // A prefab here is a blank object built from component type names alone, with no field
            // values, while a real bundle restores the saved components with their data.
            go = new GameObject(assetName, true) { blank = true };
            foreach (var typeName in types)
            {
                var t = ScriptAssemblies.FindType(typeName);
                if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogWarning("The referenced script (" + typeName + ") on this Behaviour is missing!"); continue; }
                go.AddComponent(t);
            }
            return prefabs[assetName] = go;
        }

        public Object LoadAsset(string name, Type type)
        {
            var go = Prefab(name);
            if (go == null) return null;
            if (type.IsAssignableFrom(typeof(GameObject))) return go;
            return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object
        {
            var asset = LoadAsset(name, typeof(T));
            // The request is done at once and holds only the main asset, while Unity loads over
            // several frames and also lists sub-assets.
            return new AssetBundleRequest { done = true, asset = asset, allAssets = asset == null ? new Object[0] : new[] { asset } };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var go in prefabs.Values) EngineLoop.DestroyNow(go);
            prefabs.Clear();
            destroyed = true;
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    [Serializable]
    public struct Hash128
    {
        ulong high, low;

        // Reads up to 32 hex digits; missing or invalid digits count as zero.
        public static Hash128 Parse(string hashString)
        {
            var h = new Hash128();
            for (int i = 0; i < 32; i++)
            {
                int digit = hashString != null && i < hashString.Length ? Convert.ToInt32(Uri.IsHexDigit(hashString[i]) ? hashString[i].ToString() : "0", 16) : 0;
                if (i < 16) h.high = (h.high << 4) | (uint)digit; else h.low = (h.low << 4) | (uint)digit;
            }
            return h;
        }

        public bool isValid { get { return high != 0 || low != 0; } }
        public override string ToString() { return high.ToString("x16") + low.ToString("x16"); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.high == b.high && a.low == b.low; }
        public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Hash128 h && h == this; }
        public override int GetHashCode() { return (high ^ low).GetHashCode(); }
    }

    // Downloads made with WWW.LoadFromCacheOrDownload are kept in memory for the process.
    public static class Caching
    {
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> entries = new System.Collections.Concurrent.ConcurrentDictionary<string, byte[]>();

        public static int expirationDelay { get; set; } = 150 * 24 * 3600;
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
        public static bool IsVersionCached(string url, Hash128 hash) { return entries.ContainsKey(url + hash); }
    }
}
