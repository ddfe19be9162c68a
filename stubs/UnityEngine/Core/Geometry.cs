// Stand-in for Unity's UnityEngine.Rect, Bounds, Ray and Plane: geometry computed for real.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Rect reads a negative width or height as a span from the smaller to the larger edge: x 10
    /// with width -4 gives xMin 6 and xMax 10, so Contains and Overlaps still test 6 to 10, whereas
    /// Unity returns x and x + width as they stand (10 and 6) and its default Contains is false for
    /// every point of such a rect.
    /// </summary>
    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public float xMin => Mathf.Min(x, x + width);
        public float xMax => Mathf.Max(x, x + width);
        public float yMin => Mathf.Min(y, y + height);
        public float yMax => Mathf.Max(y, y + height);
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains((Vector2)p);
        public bool Overlaps(Rect o) => o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax;
        public override string ToString() => string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    [Serializable]
    public struct Bounds
    {
        [SerializeField] Vector3 m_Center, m_Extents;
        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 extents { get => m_Extents; set => m_Extents = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
        public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public void Expand(float amount) => m_Extents += new Vector3(amount, amount, amount) * 0.5f;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Min(Vector3.Max(p, min), max);
        public float SqrDistance(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude;
        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);
        public bool IntersectRay(Ray ray, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], lo = min[i], hi = max[i];
                if (Mathf.Abs(d) < 1E-9f) { if (o < lo || o > hi) { distance = 0f; return false; } continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            distance = Mathf.Max(tmin, 0f);
            return tmax >= Mathf.Max(tmin, 0f);
        }
        public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
    }

    public struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
        public override string ToString() => "Origin: " + origin + ", Dir: " + dir;
    }

    public struct Plane
    {
        Vector3 n;
        public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; distance = -Vector3.Dot(n, inPoint); }
        public Plane(Vector3 inNormal, float d) { n = inNormal.normalized; distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a) { }
        public Vector3 normal { get => n; set => n = value; }
        public float distance { get; set; }
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(n, point) + distance;
        public bool GetSide(Vector3 point) => GetDistanceToPoint(point) > 0f;
        public bool SameSide(Vector3 a, Vector3 b) => GetSide(a) == GetSide(b);
        public Vector3 ClosestPointOnPlane(Vector3 point) => point - n * GetDistanceToPoint(point);
        public bool Raycast(Ray ray, out float enter)
        {
            float d = Vector3.Dot(ray.direction, n), a = -Vector3.Dot(ray.origin, n) - distance;
            if (Mathf.Approximately(d, 0f)) { enter = 0f; return false; }
            enter = a / d;
            return enter > 0f;
        }
    }
}
