// The engine host of the UnityEngine stand-in (not a Unity type): owns the live objects, steps frames in Unity's
// order (FixedUpdate, Update, Invoke and coroutines, LateUpdate, end-of-frame destruction, WaitForEndOfFrame), sends
// the engine's messages by reflection and lets the start and tests reset the world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal sealed class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static int loading;
        static string persistentDataPath;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static event Action Resetting;
        public static bool QuitRequested { get; internal set; }
        public static string PersistentDataPath
        {
            // Unless the host sets it, this is a fixed "persistent-data" folder under the system
            // temp path, the same for every run; Unity picks a per-product folder.
            get => persistentDataPath ??= System.IO.Path.Combine(System.IO.Path.GetTempPath(), "persistent-data");
            set => persistentDataPath = value;
        }

        public static void Reset()
        {
            foreach (var root in SceneManager.AllScenes.SelectMany(s => s.roots).ToList()) DestroyNow(root.gameObject);
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            QuitRequested = false;
            Time.Reset();
            SceneManager.ResetScenes();
            Resources.assets.Clear();
            PlayerPrefs.Forget();
            Audio.AudioMixerSnapshot.Current = null;
            Resetting?.Invoke();
        }

        public static void RegisterScene(string nameOrPath, Action build) => SceneManager.Register(nameOrPath, build);

        /// <summary>
        /// Each call is one frame that moves game time on by deltaTime, 1/60 s unless given,
        /// whatever real time has passed; Unity takes frame time from the clock.
        /// </summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            SceneManager.Process();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixed();
                RunStarts();
                Broadcast("FixedUpdate");
                Resume(c => c.wait is WaitForFixedUpdate);
                Time.EndFixed();
            }
            RunStarts();
            Broadcast("Update");
            foreach (var i in invokes.Where(i => i.at <= Time.time).OrderBy(i => i.at).ToList())
            {
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                Call(i.owner, FindMethod(i.owner.GetType(), i.method), null);
            }
            Resume(c => c.yieldFrame < Time.frameCount && !(c.wait is WaitForEndOfFrame || c.wait is WaitForFixedUpdate || c.wait is Coroutine)
                && (!(c.wait is WaitForSeconds) || Time.time >= c.resumeAt) && (!(c.wait is AsyncOperation op) || op.isDone));
            RunStarts();
            Broadcast("LateUpdate");
            FlushDestroyed();
            Resume(c => c.wait is WaitForEndOfFrame);
            FlushDestroyed();
        }

        public static int Run(int maxFrames, float deltaTime = 1f / 60f)
        {
            int frames = 0;
            while (frames < maxFrames && !QuitRequested) { Step(deltaTime); frames++; }
            if (QuitRequested) Broadcast("OnApplicationQuit");
            return frames;
        }

        // Sends OnApplicationPause(paused) to the live behaviours, as Unity does when the app goes to the background.
        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.ToList()) if (b.live) Send(b, "OnApplicationPause", paused, true);
        }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToList())
            {
                if (b.started || !b.live) continue;
                b.started = true;
                if (Call(b, FindMethod(b.GetType(), "Start"), null) is IEnumerator e) b.StartCoroutine(e);
            }
        }

        static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToList()) if (b.live && (b.started || message == "OnApplicationQuit")) Send(b, message);
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || !ready(c)) continue;
                c.Advance();
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects() =>
            SceneManager.AllScenes.SelectMany(s => s.roots.ToList()).SelectMany(r => r.Tree()).Select(t => t.gameObject);

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var k = type; k != null && m == null && !Object.EngineBases.Contains(k); k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        // Calls a message by reflection; an exception is logged and the frame goes on, as in Unity.
        internal static bool Send(Object target, string message, object arg = null, bool hasArg = false)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null) return false;
            Call(target, m, m.GetParameters().Length == 1 ? new[] { hasArg ? arg : null } : null);
            return true;
        }

        static object Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
            return null;
        }

        static void FlushDestroyed()
        {
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            var go = obj as GameObject;
            var comps = go != null ? go.transform.Tree().SelectMany(t => t.gameObject.components).ToList() : obj is Component c ? new List<Component> { c } : null;
            if (comps == null) { Send(obj, "OnDestroy"); obj.destroyed = true; return; }
            foreach (var k in comps) if (k.live) { k.live = false; Send(k, "OnDisable"); }
            foreach (var k in comps) if (k.awoken) Send(k, "OnDestroy");
            foreach (var k in comps)
            {
                k.destroyed = true;
                if (go == null) k.gameObject.components.Remove(k);
                if (k is MonoBehaviour m)
                {
                    behaviours.Remove(m);
                    m.StopAllCoroutines();
                    m.CancelInvoke();
                }
            }
            if (go == null) return;
            foreach (var t in go.transform.Tree()) t.gameObject.destroyed = true;
            var tr = go.transform;
            (tr.parent != null ? tr.parent.children : tr.scene.roots).Remove(tr);
        }
    }
}
