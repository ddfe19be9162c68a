// Stand-in for the TurboSlicer library (Sliceable, namespaces NobleMuffins.TurboSlicer and .Guts): a slice the caller
// starts yields two GameObjects, copies of the subject in its place (meshes are not cut), and raises the subject's
// Sliced event with them, at once; the subject is destroyed if asked.
using System;
using UnityEngine;
using NobleMuffins.TurboSlicer;

public class Sliceable : MonoBehaviour
{
    public event EventHandler<SliceEventArgs> Sliced;

    internal void Raise(GameObject[] parts) => Sliced?.Invoke(this, new SliceEventArgs { Parts = parts });
}

namespace NobleMuffins.TurboSlicer
{
    public class SliceEventArgs : EventArgs
    {
        public GameObject[] Parts;
    }

    public class TurboSlicerSingleton
    {
        public static TurboSlicerSingleton Instance { get; } = new TurboSlicerSingleton();

        public void Slice(GameObject subject, Vector4 planeInLocalSpace, bool destroyOriginal) => Split(subject, destroyOriginal);

        public void SliceByTriangle(GameObject subject, Vector3[] triangleInWorldSpace, bool destroyOriginal) => Split(subject, destroyOriginal);

        static void Split(GameObject subject, bool destroyOriginal)
        {
            var t = subject.transform;
            var parts = new[] { UnityEngine.Object.Instantiate(subject, t.position, t.rotation, t.parent), UnityEngine.Object.Instantiate(subject, t.position, t.rotation, t.parent) };
            var sliceable = subject.GetComponent<Sliceable>();
            if (sliceable != null) sliceable.Raise(parts);
            if (destroyOriginal) UnityEngine.Object.Destroy(subject);
        }
    }
}

namespace NobleMuffins.TurboSlicer.Guts
{
    public class ForwardPassAgent : MonoBehaviour { }

    public static class Helpers
    {
        // The plane through point with that normal, as (normal, distance).
        public static Vector4 PlaneFromPointAndNormal(Vector3 point, Vector3 normal) =>
            new Vector4(normal.x, normal.y, normal.z, -Vector3.Dot(normal, point));
    }
}
