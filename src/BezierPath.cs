using UnityEngine;

/// <summary>
/// A path of cubic Bezier segments: Points holds the local control points, three per segment plus
/// the last one, each segment starting where the previous one ends. t runs from 0 to 1 over the
/// whole path, and results are in world space.
/// </summary>
public class BezierPath : MonoBehaviour
{
    public Vector3[] Points = new Vector3[0];

    public Vector3 GetPoint(float t)
    {
        int i = Segment(ref t);
        float u = 1f - t;
        return transform.TransformPoint(u * u * u * Points[i] + 3f * u * u * t * Points[i + 1] +
                                        3f * u * t * t * Points[i + 2] + t * t * t * Points[i + 3]);
    }

    /// <summary>
    /// The normalized world-space tangent at t.
    /// </summary>
    public Vector3 GetDirection(float t)
    {
        int i = Segment(ref t);
        float u = 1f - t;
        Vector3 velocity = 3f * u * u * (Points[i + 1] - Points[i]) + 6f * u * t * (Points[i + 2] - Points[i + 1]) +
                           3f * t * t * (Points[i + 3] - Points[i + 2]);
        return transform.TransformDirection(velocity).normalized;
    }

    /// <summary>
    /// Turns t over the whole path into the index of its segment's first point and t within that
    /// segment; t = 1 falls at the end of the last segment.
    /// </summary>
    private int Segment(ref float t)
    {
        int count = (Points.Length - 1) / 3;
        t = Mathf.Clamp01(t) * count;
        int i = Mathf.Min((int)t, count - 1);
        t -= i;
        return i * 3;
    }
}
