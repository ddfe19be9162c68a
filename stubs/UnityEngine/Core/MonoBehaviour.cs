// Stand-in for Unity's UnityEngine.MonoBehaviour and ScriptableObject: coroutines and Invoke run on the frames the
// host steps; the engine's messages are sent by EngineHost.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null) =>
            Begin((IEnumerator)EngineHost.FindMethod(GetType(), methodName).Invoke(this, value == null ? null : new[] { value }), methodName);
        Coroutine Begin(IEnumerator routine, string method)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine) { method = method };
            EngineHost.coroutines.Add(c);
            c.Advance();
            return c;
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        /// <summary>
        /// Stops every coroutine running this IEnumerator, whichever behaviour started it, where
        /// Unity's StopCoroutine stops only those of the behaviour it is called on.
        /// </summary>
        public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineHost.coroutines.Where(c => c.routine == routine).ToList()) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in EngineHost.coroutines.Where(c => c.owner == this && c.method == methodName).ToList()) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in EngineHost.coroutines.Where(c => c.owner == this).ToList()) c.Stop(); }

        public void Invoke(string methodName, float time) => EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = -1f });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        public void CancelInvoke() => EngineHost.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => EngineHost.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => EngineHost.invokes.Any(i => i.owner == this);
        public bool IsInvoking(string methodName) => EngineHost.invokes.Any(i => i.owner == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            InitSerialized(o);
            EngineHost.Send(o, "Awake");
            EngineHost.Send(o, "OnEnable");
            return o;
        }
    }
}
