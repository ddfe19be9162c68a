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

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly List<(string key, Action build)> registered = new List<(string, Action)>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<Action> pending = new List<Action>();
        static SceneData active, dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneData ActiveScene => active ??= Add(new SceneData { name = "", path = "", isLoaded = true });
        internal static SceneData DontDestroyScene => dontDestroy ??= new SceneData { name = "DontDestroyOnLoad", path = "", isLoaded = true };
        internal static IEnumerable<SceneData> AllScenes => scenes.Concat(dontDestroy != null ? new[] { dontDestroy } : new SceneData[0]).ToList();
        static SceneData Add(SceneData s) { scenes.Add(s); return s; }
        internal static void Register(string nameOrPath, Action build) => registered.Add((nameOrPath, build));
        internal static void ResetScenes() { scenes.Clear(); pending.Clear(); registered.Clear(); active = null; dontDestroy = null; }

        public static int sceneCount => scenes.Count;
        public static Scene GetActiveScene() => new Scene(ActiveScene);
        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name || s.path == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.data == dontDestroy) return false;
            var old = ActiveScene;
            active = scene.data;
            if (old != active) activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        static int Find(string nameOrPath) => registered.FindIndex(r => r.key == nameOrPath || System.IO.Path.GetFileNameWithoutExtension(r.key) == nameOrPath);

        // LoadScene loads whole at the next frame; LoadSceneAsync over the next frames.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(Find(sceneName), mode, sceneName, 0.9f);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode, "#" + sceneBuildIndex, 0.9f);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(Find(sceneName), mode, sceneName, 0f);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode, "#" + sceneBuildIndex, 0f);

        // Progress goes to 0.9 at the first frame, then (when activation is allowed) the scene's objects are built.
        static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode, string asked, float progress)
        {
            if (index < 0 || index >= registered.Count)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation { progress = progress };
            Action step = null;
            step = () =>
            {
                if (op.progress < 0.9f || !op.allowSceneActivation) { op.progress = 0.9f; pending.Add(step); return; }
                if (mode == LoadSceneMode.Single)
                    foreach (var s in scenes.ToList()) Unload(s);
                var key = registered[index].key;
                // The path stays empty unless the registered key contains a slash, unlike Unity,
                // where a scene loaded from the build list always carries its asset path.
                var scene = Add(new SceneData { name = System.IO.Path.GetFileNameWithoutExtension(key), path = key.Contains("/") ? key : "", buildIndex = index });
                var old = active;
                active = scene;
                registered[index].build?.Invoke();
                scene.isLoaded = true;
                if (mode == LoadSceneMode.Single) Time.LevelLoaded();
                else active = old;
                sceneLoaded?.Invoke(new Scene(scene), mode);
                if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(new Scene(old), new Scene(scene));
                op.Complete();
            };
            pending.Add(step);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(new Scene(scenes.FirstOrDefault(s => s.buildIndex == sceneBuildIndex)));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded || scenes.Count < 2) { Debug.LogError("Unloading the last loaded scene or an invalid scene is not supported"); return null; }
            var op = new AsyncOperation();
            pending.Add(() => { Unload(scene.data); op.Complete(); });
            return op;
        }

        static void Unload(SceneData s)
        {
            foreach (var root in s.roots.ToList()) EngineHost.DestroyNow(root.gameObject);
            s.isLoaded = false;
            scenes.Remove(s);
            if (active == s)
            {
                active = scenes.FirstOrDefault();
                if (active != null) activeSceneChanged?.Invoke(new Scene(s), new Scene(active));
            }
            sceneUnloaded?.Invoke(new Scene(s));
        }

        // Runs the scene work queued before this frame, one step each.
        internal static void Process()
        {
            var now = pending.ToList();
            pending.Clear();
            foreach (var a in now) a();
        }
    }
}
