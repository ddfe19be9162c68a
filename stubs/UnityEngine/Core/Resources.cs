// Stand-in for Unity's UnityEngine.Resources and TextAsset: assets are what the host registered with
// EngineHost.RegisterResource; Load gives null where nothing is there. Unloading frees nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) => assets.FirstOrDefault(a => a.path == path && systemTypeInstance.IsInstanceOfType(a.asset)).asset;
        public static T[] LoadAll<T>(string path) where T : Object =>
            assets.Where(a => path == "" || a.path == path || a.path.StartsWith(path.TrimEnd('/') + "/")).Select(a => a.asset).OfType<T>().ToArray();
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
        public override string ToString() => text;
    }

    public static partial class EngineHost
    {
        // Puts an asset where Resources.Load finds it (path without extension, as under a Resources folder).
        public static void RegisterResource(string path, Object asset) => Resources.assets.Add((path, asset));
    }
}
