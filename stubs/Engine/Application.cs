// Stand-in for the engine's application services: Application, Debug, SystemInfo, Screen, Input, Resources and settings.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }

    public static class Application
    {
        static string dataPath;

        // Stand-in: settable; defaults to $GAME_PERSISTENT_DATA_PATH or <app folder>/PersistentData; created on demand.
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(dataPath))
                {
                    var env = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                    dataPath = string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "PersistentData") : env;
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        /// <summary>
        /// This is always Android here, while Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        // Stand-in: URLs passed to OpenURL and whether Quit was called, for tests to read (cleared by EngineLoop.Reset).
        public static readonly List<string> openedURLs = new List<string>();
        public static bool quitRequested;

        public static void OpenURL(string url) { openedURLs.Add(url); }
        public static void Quit() { quitRequested = true; }
        public static void ExternalCall(string functionName, params object[] args) { }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return SceneManagement.SceneManager.LoadAsync(levelName, -1, SceneManagement.LoadSceneMode.Additive);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[Log] " + message); }
        public static void LogWarning(object message) { Console.WriteLine("[Warning] " + message); }
        public static void LogError(object message) { Console.WriteLine("[Error] " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("[Exception] " + exception); }
        public static void Break() { }
        public static void DebugBreak() { }
    }

    public static class SystemInfo
    {
        static string id;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id == null)
                {
                    var seed = System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName);
                    // The value is a lowercase hex SHA-1 of the machine and user names, so it
                    // stays the same for one account on one host, while Unity takes the identifier
                    // from the device.
                    id = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(seed)).ToLowerInvariant();
                }
                return id;
            }
        }
        /// <summary>
        /// This is a fixed string here, while Unity reports the real hardware model.
        /// </summary>
        public static string deviceModel { get { return "StandIn Device"; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1920 by 1080 here, while Unity reports the actual screen.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        /// <summary>
        /// This is always zero here, while Unity tracks the real pointer.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        // Stand-in only: the key counts as pressed during the next frame only.
        public static void PressKey(KeyCode key) { lock (pressed) pressed.Add(key); }
        internal static void BeginFrame() { down.Clear(); lock (pressed) { down.UnionWith(pressed); pressed.Clear(); } }
        internal static void EndFrame() { down.Clear(); }
        internal static void Clear() { lock (pressed) pressed.Clear(); down.Clear(); }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text { get { return new StreamReader(new MemoryStream(bytes ?? new byte[0])).ReadToEnd(); } }
    }

    public static class Resources
    {
        // Text assets are files under <app folder>/Resources/<path>.<any extension>.
        public static Object Load(string path)
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            // Every matching file loads as a TextAsset whatever it holds, while Unity's
            // Resources.Load returns the stored asset's own type.
            foreach (var f in Directory.GetFiles(dir, file + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == file)
                    return new TextAsset { name = file, bytes = File.ReadAllBytes(f) };
            return null;
        }
    }
}
