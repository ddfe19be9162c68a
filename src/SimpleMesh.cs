/*
 * Serializable holder for a mesh's colors, normals, triangles, UVs, vertices and submesh count.
 * The copy constructor shares the source's arrays rather than duplicating them.
 */
using UnityEngine;

[System.Serializable]
public class SimpleMesh
{
	public int subMeshCount;
	public int[] triangles;
	public Vector2[] uvs;
	public Vector3[] vertices;
	public Vector3[] normals;
	public Color[] colors;
	/// <summary>
	/// A null mesh leaves every field at its default.
	/// </summary>
	public SimpleMesh(Mesh mesh)
	{
        if (mesh != null)
        {
            colors = mesh.colors;
            normals = mesh.normals;
            subMeshCount = mesh.subMeshCount;
            triangles = mesh.triangles;
            uvs = mesh.uv;
            vertices = mesh.vertices;
        }
	}

	public SimpleMesh(SimpleMesh simpleMesh)
	{
        // A null source likewise leaves every field at its default.
        if (simpleMesh != null)
        {
            colors = simpleMesh.colors;
            normals = simpleMesh.normals;
            subMeshCount = simpleMesh.subMeshCount;
            triangles = simpleMesh.triangles;
            uvs = simpleMesh.uvs;
            vertices = simpleMesh.vertices;
        }
	}
}
