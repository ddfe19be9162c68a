// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with a real listener list.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// UnityEvent here keeps only listeners added in code; unlike Unity, it has no persistent
    /// inspector listeners, so RemoveAllListeners empties it entirely.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate call) { listeners.Add(call); }

        protected void Remove(Delegate call) { listeners.Remove(call); }

        // A copy, so a listener may add or remove listeners while the event runs.
        protected Delegate[] Listeners() { return listeners.ToArray(); }

        public void RemoveAllListeners() { listeners.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Listeners()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners()) call(arg0);
        }
    }
}
