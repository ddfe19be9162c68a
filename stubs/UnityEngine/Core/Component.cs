// Stand-in for Unity's UnityEngine.Component and Behaviour: the parts of a GameObject, with the enabled flag and
// the Awake/OnEnable/OnDisable bookkeeping of the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awoken, live;
        /// <summary>
        /// No destroyed check: after Destroy it still returns the old GameObject, and transform,
        /// tag and the lookups below go through it, where Unity throws MissingReferenceException.
        /// </summary>
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        // Awake on the first activation, then OnEnable/OnDisable when "enabled and active" changes.
        internal void Refresh()
        {
            if (destroyed) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                EngineHost.Send(this, "Awake");
                if (destroyed) return;
            }
            bool want = active && (!(this is Behaviour b) || b.enabledField);
            if (want == live) return;
            live = want;
            EngineHost.Send(this, want ? "OnEnable" : "OnDisable");
            if (!want && this is MonoBehaviour m && !gameObject.activeInHierarchy) m.StopAllCoroutines();
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessageUpwards(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set { if (enabledField == value) return; enabledField = value; if (EngineHost.loading == 0) Refresh(); }
        }
        public bool isActiveAndEnabled => live;
    }
}
