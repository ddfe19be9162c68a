/*
 * Two plain value holders: a mesh's vertex and triangle arrays, and a center point paired with a
 * target transform, each built by assigning its arguments.
 */
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
public struct SliceMesh
{
    public Vector3[] Vertices;
    public int[] Triangles;
    public SliceMesh(Vector3[] vertices, int[] triangles)
    {
        Vertices = vertices;
        Triangles = triangles;
    }
}
public struct SlicePart
{
    public Vector3 Center;
    public Transform Target;
    public SlicePart(Vector3 center, Transform target)
    {
        Center = center;
        Target = target;
    }
}
