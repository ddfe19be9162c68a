// Stand-in for Unity's UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable sent as in Unity),
// tag, layer, Find and SendMessage kept for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The layer setter takes any int, where Unity logs an error for a layer outside 0 to 31; the
    /// tag setter takes any string, where Unity throws for a tag that is not defined in the
    /// project.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, (Transform)null) { }
        public GameObject(string name, params Type[] components) : this(name, (Transform)null)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, Transform parent)
        {
            this.name = name;
            var t = new Transform { gameObject = this };
            components.Add(t);
            t.Attach(parent);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.scene);
        public bool activeSelf { get => activeSelfField; internal set => activeSelfField = value; }
        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            RefreshTree();
        }

        // Sends Awake/OnEnable or OnDisable to the components of this tree whose state changed, as Unity does.
        internal void RefreshTree()
        {
            if (EngineHost.loading > 0) return;
            foreach (var c in components.ToList()) c.Refresh();
            foreach (Transform child in transform) child.gameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = AddComponentRaw(componentType);
            if (EngineHost.loading == 0) c.Refresh();
            return c;
        }
        internal Component AddComponentRaw(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            if (c is Transform t) t.Replace(transform);   // a RectTransform takes the place of the Transform
            else components.Add(c);
            InitSerialized(c);
            if (c is MonoBehaviour m) EngineHost.behaviours.Add(m);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(components.OfType<T>()); }

        // The object itself is always searched, as in Unity; includeInactive decides only about the others.
        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform)
                if (includeInactive || child.gameObject.activeInHierarchy)
                    foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t == transform || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInParent<T>() => Ancestors(false).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        public Component GetComponentInParent(Type type) => Ancestors(false).SelectMany(g => g.components).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in EngineHost.AllGameObjects())
            {
                if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                var t = g.transform;
                int i = parts.Length - 1;
                while (i > 0 && t.parent != null && t.parent.name == parts[i - 1]) { t = t.parent; i--; }
                if (i == 0 && (!name.StartsWith("/") || t.parent == null)) return g;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineHost.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToList()) received |= EngineHost.Send(c, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        /// <summary>
        /// The options argument is ignored: each object in the tree is sent DontRequireReceiver, so
        /// no error is logged when nothing receives the message, where Unity logs one under
        /// RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in Tree(false).ToList()) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }
        /// <summary>
        /// The options argument is ignored here as in BroadcastMessage, so RequireReceiver logs
        /// nothing when no ancestor receives the message, unlike Unity.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in Ancestors(false).ToList()) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        // The mesh, renderer and collider parts are the engine-rest stand-ins, found by name.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            string collider = type == PrimitiveType.Cube ? "BoxCollider" : type == PrimitiveType.Sphere ? "SphereCollider" : type <= PrimitiveType.Cylinder ? "CapsuleCollider" : "MeshCollider";
            // A type missing from this assembly is skipped with no error, where Unity's
            // CreatePrimitive always adds a MeshFilter, a MeshRenderer and the collider.
            foreach (var n in new[] { "MeshFilter", "MeshRenderer", collider })
                if (typeof(GameObject).Assembly.GetType("UnityEngine." + n) is Type t) go.AddComponent(t);
            return go;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
}
