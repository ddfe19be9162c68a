// Stand-in for Unity's UnityEngine.Object: names, Unity's "== null" after destruction, Destroy at the end of the
// frame, Instantiate as a deep copy of the GameObject tree (serialized fields copied, references inside the tree
// remapped to the clones), DontDestroyOnLoad and FindObject(s)OfType over the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.objectName : objectName;
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) EngineHost.destroyQueue.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored here and the object is destroyed at once,
        /// unlike Unity, which refuses with an error to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineHost.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var root = (target as GameObject ?? (target as Component)?.gameObject)?.transform.root;
            // A child GameObject, or a component on one, moves its whole root into the
            // DontDestroyOnLoad scene here, unlike Unity, which only accepts root GameObjects or
            // components on them and otherwise just logs a warning.
            if (root != null) root.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) =>
            EngineHost.AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => type == typeof(GameObject) ? new Object[] { g } : (IEnumerable<Object>) g.components.Where(type.IsInstanceOfType))
                .ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, (position, rotation));
        public static Object Instantiate(Object original) => Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Clone(original, parent, worldPositionStays, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, (position, rotation));

        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (src == null)
            {
                var copy = original is ScriptableObject ? (Object)Activator.CreateInstance(original.GetType(), true) : (Object)original.MemberwiseClone();
                copy.id = ++nextId;
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.objectName = original.name + "(Clone)";
                return copy;
            }
            EngineHost.loading++;
            GameObject root;
            try
            {
                root = CopyTree(src, parent, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && c.GetType() != typeof(Transform)) CopyFields(c, pair.Value, map);
            }
            finally { EngineHost.loading--; }
            root.objectName = src.objectName + "(Clone)";
            Transform t = root.transform, s = src.transform;
            if (pose != null) { t.position = pose.Value.pos; t.rotation = pose.Value.rot; }
            else if (parent == null || worldStays) { t.position = s.position; t.rotation = s.rotation; }
            root.RefreshTree();
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.objectName, parent) { activeSelf = src.activeSelf, layer = src.layer, tag = src.tag };
            Transform s = src.transform, t = s.GetType() == typeof(Transform) ? go.transform : (Transform)go.AddComponentRaw(s.GetType());
            map[src] = go;
            map[s] = t;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            foreach (var c in src.components.Skip(1).ToList()) map[c] = go.AddComponentRaw(c.GetType());
            foreach (Transform child in s) CopyTree(child.gameObject, t, map);
            return go;
        }

        internal static readonly Type[] EngineBases = { typeof(Object), typeof(Component), typeof(Transform), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        // The fields Unity's serializer keeps: public or [SerializeField], of a serializable type. Stand-ins of engine
        // types (declared in this assembly, not MonoBehaviours) keep their state in private fields: those are kept too.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            bool engine = type.Assembly == typeof(Object).Assembly && !typeof(MonoBehaviour).IsAssignableFrom(type);
            for (var k = type; k != null && !EngineBases.Contains(k); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (engine || f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                        yield return f;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var clone) ? clone : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) copy.Add(CopyValue(e, map));
                    return copy;
            }
            var type = v.GetType();
            if (type.IsValueType || !IsSerializable(type)) return v;
            var obj = Activator.CreateInstance(type, true);
            CopyFields(v, obj, map);
            return obj;
        }

        // Unity's serializer: serialized fields of list, array, string or [Serializable] class type are never null.
        internal static void InitSerialized(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                var t = f.FieldType;
                object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.IsClass && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : null;
                if (value == null) continue;
                if (!(value is IList) && !(value is string)) InitSerialized(value, depth + 1);
                f.SetValue(target, value);
            }
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
