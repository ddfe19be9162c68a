// Stand-in for the TurboSlicer library (Sliceable, namespaces NobleMuffins.TurboSlicer and .Guts): a slice the caller
// starts cuts the subject's MeshFilter mesh along the plane, at once. Each side becomes a GameObject, a copy of the
// subject in its place whose mesh is the subject's clipped to that side (normals, uv and colours interpolated at the
// cut, submeshes merged into one) and closed by a fan over the cut, its bounds recalculated; the parts (the plane's
// positive side first) are handed to the subject's Sliced event and the subject is destroyed if asked. A plane that
// misses the mesh leaves the subject whole: the event is raised with no parts.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public void Slice(GameObject subject, Vector4 planeInLocalSpace, bool destroyOriginal) => Split(subject, planeInLocalSpace, destroyOriginal);

        // The plane through the three points, its normal Cross(b - a, c - a), as Unity's Plane takes them.
        public void SliceByTriangle(GameObject subject, Vector3[] triangleInWorldSpace, bool destroyOriginal)
        {
            var p = triangleInWorldSpace.Select(subject.transform.InverseTransformPoint).ToArray();
            Split(subject, Guts.Helpers.PlaneFromPointAndNormal(p[0], Vector3.Cross(p[1] - p[0], p[2] - p[0])), destroyOriginal);
        }

        static void Split(GameObject subject, Vector4 plane, bool destroyOriginal)
        {
            var filter = subject.GetComponent<MeshFilter>();
            var meshes = filter == null || filter.sharedMesh == null ? null : Cut(filter.sharedMesh, plane);
            GameObject[] parts = null;
            if (meshes != null)
            {
                var t = subject.transform;
                parts = meshes.Select(mesh =>
                {
                    var part = UnityEngine.Object.Instantiate(subject, t.position, t.rotation, t.parent);
                    part.GetComponent<MeshFilter>().mesh = mesh;
                    return part;
                }).ToArray();
            }
            var sliceable = subject.GetComponent<Sliceable>();
            if (sliceable != null) sliceable.Raise(parts);
            if (destroyOriginal && parts != null) UnityEngine.Object.Destroy(subject);
        }

        // A vertex with the attributes a part keeps.
        struct Point
        {
            public Vector3 Position, Normal;
            public Vector2 Uv;
            public Color Color;

            public static Point Lerp(Point a, Point b, float t) => new Point
            {
                Position = Vector3.LerpUnclamped(a.Position, b.Position, t), Normal = Vector3.LerpUnclamped(a.Normal, b.Normal, t).normalized,
                Uv = Vector2.LerpUnclamped(a.Uv, b.Uv, t), Color = Color.LerpUnclamped(a.Color, b.Color, t)
            };
        }

        // One side's mesh as it is built: a vertex of the subject, or the cut on one of its edges, is added once.
        class Side
        {
            public readonly List<Point> Points = new List<Point>();
            public readonly List<int> Triangles = new List<int>();
            readonly Dictionary<(int, int), int> made = new Dictionary<(int, int), int>();

            public int Add(Point point) { Points.Add(point); return Points.Count - 1; }

            public int Of((int, int) edge, Func<Point> point) => made.TryGetValue(edge, out int i) ? i : made[edge] = Add(point());

            public void Fan(List<int> polygon)
            {
                for (int k = 1; k + 1 < polygon.Count; k++) Triangles.AddRange(new[] { polygon[0], polygon[k], polygon[k + 1] });
            }
        }

        // The mesh on each side of the plane (x, y, z) . v + w = 0, the positive side first; null where one side is empty.
        static Mesh[] Cut(Mesh mesh, Vector4 plane)
        {
            var vertices = mesh.vertices;
            var normals = mesh.normals;
            var uv = mesh.uv;
            var colors = mesh.colors;
            var triangles = mesh.triangles;
            var d = vertices.Select(v => Vector3.Dot(plane, v) + plane.w).ToArray();
            if (!d.Any(x => x > 0f) || !d.Any(x => x < 0f)) return null;

            Point At(int i) => new Point { Position = vertices[i], Normal = i < normals.Length ? normals[i] : default, Uv = i < uv.Length ? uv[i] : default, Color = i < colors.Length ? colors[i] : default };
            Point Crossing((int lo, int hi) e) => Point.Lerp(At(e.lo), At(e.hi), d[e.lo] / (d[e.lo] - d[e.hi]));
            var sides = new[] { new Side(), new Side() };
            // The cut edges (a, b), each as the positive side's polygon runs along it.
            var cut = new List<(Point a, Point b)>();
            for (int t = 0; t < triangles.Length; t += 3)
            {
                var polygons = new[] { new List<int>(), new List<int>() };
                var crossed = new List<Point>();
                for (int k = 0; k < 3; k++)
                {
                    int i = triangles[t + k], j = triangles[t + (k + 1) % 3];
                    int s = d[i] > 0f ? 0 : 1;
                    polygons[s].Add(sides[s].Of((i, i), () => At(i)));
                    if (d[i] > 0f == d[j] > 0f) continue;
                    var edge = (Math.Min(i, j), Math.Max(i, j));
                    var crossing = Crossing(edge);
                    for (s = 0; s < 2; s++) polygons[s].Add(sides[s].Of(edge, () => crossing));
                    crossed.Add(crossing);
                }
                for (int s = 0; s < 2; s++) sides[s].Fan(polygons[s]);
                if (crossed.Count == 2) cut.Add(d[triangles[t]] > 0f ? (crossed[0], crossed[1]) : (crossed[1], crossed[0]));
            }
            if (cut.Count == 0) return null;

            // The cut face: a fan from the cut's middle, run against each side's own edges so that each part is closed,
            // facing out of the part.
            var middle = cut[0].a;
            for (int k = 0; k < cut.Count; k++) middle = Point.Lerp(middle, cut[k].b, 1f / (k + 2));
            for (int s = 0; s < 2; s++)
            {
                Point Facing(Point p) { p.Normal = ((Vector3)plane).normalized * (s == 0 ? -1f : 1f); return p; }
                int centre = sides[s].Add(Facing(middle));
                foreach (var (a, b) in cut)
                {
                    int ia = sides[s].Add(Facing(a)), ib = sides[s].Add(Facing(b));
                    sides[s].Triangles.AddRange(s == 0 ? new[] { centre, ib, ia } : new[] { centre, ia, ib });
                }
            }

            return sides.Select(side =>
            {
                var part = new Mesh { name = mesh.name };
                part.vertices = side.Points.Select(p => p.Position).ToArray();
                if (normals.Length > 0) part.normals = side.Points.Select(p => p.Normal).ToArray();
                if (uv.Length > 0) part.uv = side.Points.Select(p => p.Uv).ToArray();
                if (colors.Length > 0) part.colors = side.Points.Select(p => p.Color).ToArray();
                part.triangles = side.Triangles.ToArray();
                part.RecalculateBounds();
                return part;
            }).ToArray();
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
