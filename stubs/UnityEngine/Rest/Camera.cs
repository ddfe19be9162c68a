// Stand-in for Unity's Camera (a simple perspective or orthographic projection over the host's screen size), Light,
// LineRenderer and TrailRenderer: settings kept, nothing drawn. While a camera is on, renderers that come into or go
// out of the cameras' views get OnBecameVisible and OnBecameInvisible after LateUpdate, as Unity's rendering sends.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public DepthTextureMode depthTextureMode { get; set; }

        void OnEnable() { VisibilityWatcher.Ensure(); }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        // The enabled cameras of active objects.
        internal static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        // Half the view's width and height at distance z in front of the camera.
        Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfSize(local.z);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var half = HalfSize(position.z);
            var local = new Vector3((2f * position.x - 1f) * half.x, (2f * position.y - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        // True when the box's centre or a corner lies inside the view between the clip planes.
        internal bool Sees(Bounds b)
        {
            for (int i = 0; i < 9; i++)
            {
                var p = i == 8 ? b.center : new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                var v = WorldToViewportPoint(p);
                if (v.z >= nearClipPlane && v.z <= farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) return true;
            }
            return false;
        }
    }

    // The hidden object that finds out, each frame, which renderers the cameras see.
    sealed class VisibilityWatcher : MonoBehaviour
    {
        static VisibilityWatcher instance;
        readonly HashSet<Renderer> seen = new HashSet<Renderer>();

        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("VisibilityWatcher") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go);
            instance = go.AddComponent<VisibilityWatcher>();
        }

        void LateUpdate()
        {
            var now = new HashSet<Renderer>(FindObjectsOfType<Renderer>().Where(r => r.isVisible));
            foreach (var r in seen.Where(r => r != null && !now.Contains(r)).ToList()) r.gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
            foreach (var r in now.Where(r => !seen.Contains(r)).ToList()) r.gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
            seen.Clear();
            seen.UnionWith(now);
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;
    }

    public sealed class LineRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        readonly List<Vector3> positions = new List<Vector3> { Vector3.zero, Vector3.zero };

        public Vector3 GetPosition(int index) { return positions[index]; }

        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public sealed class TrailRenderer : Renderer
    {
        // No trail is recorded, so there is nothing to clear.
        public void Clear() { }
    }
}
