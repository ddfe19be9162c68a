// Stand-in for Unity's physics (Collider and its kinds, Rigidbody, Physics, RaycastHit, Collision, LayerMask,
// PhysicMaterial): nothing is simulated. Colliders have world bounds from their transform (the box around the shape),
// and the queries test rays and swept boxes against those bounds (triggers included, as by Unity's default),
// honouring layer masks and enabled/active. Rigidbodies keep their values; forces change the velocity they report and move nothing.
// Trigger and collision messages are sent by the host (EngineHost.SendTrigger/SendCollision).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class PhysicMaterial : Object
    {
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public PhysicMaterial sharedMaterial { get; set; }

        /// <summary>
        /// Unlike Unity, which gives the collider its own copy of a shared material on the first
        /// read, this reads and sets the shared material itself.
        /// </summary>
        public PhysicMaterial material { get { return sharedMaterial; } set { sharedMaterial = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // The shape's box in the collider's own space.
        protected abstract Bounds LocalBounds { get; }

        // The world box around the shape's box as the transform places it.
        public Bounds bounds { get { return transform.ToWorld(LocalBounds); } }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    static class BoundsExtensions
    {
        // The world box around a box of the transform's space.
        internal static Bounds ToWorld(this Transform transform, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        protected override Bounds LocalBounds { get { return new Bounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        protected override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * (2f * radius)); } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // 0, 1, 2: the axis X, Y or Z the capsule lies along.
        public int direction { get; set; } = 1;

        protected override Bounds LocalBounds
        {
            get
            {
                var size = Vector3.one * (2f * radius);
                size[direction] = Mathf.Max(height, 2f * radius);
                return new Bounds(center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        protected override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
    }

    public class Rigidbody : Component
    {
        Vector3 velocityField, angularVelocityField;

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }

        /// <summary>
        /// Stays zero until it is set; Unity works out the default from the attached colliders.
        /// </summary>
        public Vector3 centerOfMass { get; set; }

        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public Vector3 velocity { get { return velocityField; } set { velocityField = value; } }

        public Vector3 angularVelocity { get { return angularVelocityField; } set { angularVelocityField = value; } }

        // The velocity change one physics step of this force would give; a kinematic body takes none.
        Vector3 Change(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return Vector3.zero;
            switch (mode)
            {
                case ForceMode.Force: return force * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                case ForceMode.Impulse: return force / mass;
                default: return force;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocityField += Change(force, mode); }

        /// <summary>
        /// The position is ignored, so no torque is added; Unity also turns the force's offset from
        /// the centre of mass into torque.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }

        /// <summary>
        /// Torque is scaled by mass as a force is, whereas Unity divides by the body's inertia
        /// tensor in Force and Impulse modes.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { angularVelocityField += Change(torque, mode); }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider { get; set; }

        /// <summary>
        /// This is always the collider's transform; in Unity, a hit on a collider with an attached
        /// rigidbody gives the rigidbody's transform.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }
    }

    // What a collision message tells about the other side; built by EngineHost.SendCollision.
    public class Collision
    {
        public Collision(Collider collider, ContactPoint[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts;
        }

        public Collider collider { get; }

        public ContactPoint[] contacts { get; }

        /// <summary>
        /// Both gameObject and transform read the collider here; in Unity they come from the other
        /// rigidbody when there is one, and from the collider otherwise.
        /// </summary>
        public GameObject gameObject { get { return collider.gameObject; } }

        public Transform transform { get { return collider.transform; } }

        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    [Serializable]
    public struct LayerMask
    {
        // The layer names, index = layer; Unity's built-in ones unless the host sets others.
        internal static readonly string[] names = new string[32];

        static LayerMask() { Reset(); }

        internal static void Reset()
        {
            Array.Clear(names, 0, names.Length);
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }

        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            ignoredPairs.Clear();
            ignoredLayers.Clear();
        }

        // Kept for a simulation that does not run; the queries do not read them, as in Unity.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignoredPairs.Add((collider1, collider2)); else { ignoredPairs.Remove((collider1, collider2)); ignoredPairs.Remove((collider2, collider1)); }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return ignoredPairs.Contains((collider1, collider2)) || ignoredPairs.Contains((collider2, collider1));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var pair = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore) ignoredLayers.Add(pair); else ignoredLayers.Remove(pair);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayers.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
        }

        // Every hit of a box of halfExtents (zero for a ray) swept from origin along direction, nearest first. A collider
        // the sweep starts in is left out, or with keepOverlaps (as by Unity's box casts that return all hits) hit at
        // distance 0 with the point zero and the normal against the sweep.
        static List<RaycastHit> Sweep(Vector3 origin, Vector3 halfExtents, Vector3 direction, float maxDistance, int layerMask, bool keepOverlaps = false)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var bounds = c.bounds;
                var swept = bounds;
                swept.extents += halfExtents;
                if (swept.Contains(origin))
                {
                    if (keepOverlaps) hits.Add(new RaycastHit { collider = c, normal = -ray.direction });
                    continue;
                }
                if (!swept.IntersectRay(ray, out float distance) || distance > maxDistance) continue;
                var center = ray.GetPoint(distance);
                hits.Add(new RaycastHit { collider = c, distance = distance, point = bounds.ClosestPoint(center), normal = FaceNormal(swept, center) });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // The outward normal of the box face that a point on the box lies on.
        static Vector3 FaceNormal(Bounds b, Vector3 point)
        {
            var local = point - b.center;
            int axis = 0;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = b.extents[i] - Mathf.Abs(local[i]);
                if (gap < best) { best = gap; axis = i; }
            }
            var n = Vector3.zero;
            n[axis] = Mathf.Sign(local[axis]);
            return n;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return First(Sweep(origin, Vector3.zero, direction, maxDistance, layerMask), out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask);
        }

        /// <summary>
        /// Here the results come sorted nearest first, whereas Unity does not sort them.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Sweep(ray.origin, Vector3.zero, ray.direction, maxDistance, layerMask), results);
        }

        // The box is swept as the axis-aligned box around it turned by orientation.
        static Vector3 Around(Vector3 halfExtents, Quaternion orientation)
        {
            var e = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                var axis = Vector3.zero;
                axis[i] = halfExtents[i];
                axis = orientation * axis;
                e += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
            }
            return e;
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return First(Sweep(center, Around(halfExtents, orientation), direction, maxDistance, layerMask), out hitInfo);
        }

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Sweep(center, Around(halfExtents, orientation), direction, maxDistance, layerMask, true).ToArray();
        }

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Sweep(center, Around(halfExtents, orientation), direction, maxDistance, layerMask, true), results);
        }
    }
}
