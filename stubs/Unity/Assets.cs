// Stands in for Unity's asset loading: Resources and TextAsset (files under Resources.RootPath), WWW (files on this
// machine only), AssetBundle, and SceneManagement (scenes are builders the game registers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; }
        public string text => Decode(bytes);
        internal static string Decode(byte[] b) => new StreamReader(new MemoryStream(b), true).ReadToEnd();
    }

    public sealed class Resources
    {
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        // A text asset by path under RootPath, with or without its extension.
        public static Object Load(string path)
        {
            string file = Path.Combine(RootPath, path), dir = Path.GetDirectoryName(file);
            if (!File.Exists(file))
                file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(file) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    // Reads a plain path or a file:// URL at once; any other host cannot be reached.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            string path = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? "/" + Uri.UnescapeDataString(url.Substring(5).Split('?')[0]).TrimStart('/')
                : url.Contains("://") ? null : url;
            if (path == null) error = "cannot reach host";
            else if (!File.Exists(path)) error = "404 Not Found: " + path;
            else bytes = File.ReadAllBytes(path);
        }

        public byte[] bytes { get; } = new byte[0];
        public string text => TextAsset.Decode(bytes);
        public string error { get; }
        public bool isDone => true;
        public float progress => 1;
        public int bytesDownloaded => bytes.Length;
        public override bool keepWaiting => false;
        public void Dispose() { }
    }

    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle { name = Path.GetFileNameWithoutExtension(path) } : null;
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<(string name, AsyncOperation op)> pending = new List<(string, AsyncOperation)>();

        // The game names each scene's builder; LoadSceneAsync runs it at the start of the next frame.
        public static void RegisterScene(string name, Action build) => builders[name] = build;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, op));
            return op;
        }

        public static bool UnloadScene(string sceneName) => builders.ContainsKey(sceneName);

        internal static void RunPending(bool run = true)
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var (name, op) in now)
            {
                if (!run) continue;
                if (builders.TryGetValue(name, out var build)) build();
                else Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered");
                op.isDone = true;
            }
        }
    }
}
