// Stand-in for Unity's UnityEngine.SceneManagement: scenes hold the root objects created while they are active and
// what the host registered for them with EngineHost.RegisterScene; loading and unloading run over frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public string name, path;
        public int buildIndex = -1;
        public bool isLoaded;
        public readonly List<Transform> roots = new List<Transform>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public string path => data?.path;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.isLoaded;
        public int handle => data?.handle ?? 0;
        public int rootCount => data?.roots.Count ?? 0;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data.roots.Select(t => t.gameObject).ToArray();

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> scenes = new List<SceneData>();
        static SceneData active, dontDestroy;

        internal static SceneData ActiveScene => active ??= Add(new SceneData { name = "", path = "", isLoaded = true });
        internal static SceneData DontDestroyScene => dontDestroy ??= new SceneData { name = "DontDestroyOnLoad", path = "", isLoaded = true };
        internal static IEnumerable<SceneData> AllScenes => scenes.Concat(dontDestroy != null ? new[] { dontDestroy } : new SceneData[0]).ToList();
        static SceneData Add(SceneData s) { scenes.Add(s); return s; }
        internal static void ResetScenes() { scenes.Clear(); active = null; dontDestroy = null; }

        public static int sceneCount => scenes.Count;
        public static Scene GetActiveScene() => new Scene(ActiveScene);
        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);
    }
}
