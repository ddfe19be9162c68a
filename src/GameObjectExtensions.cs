using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Sets the layer on parent and, by default, on every descendant including inactive ones.
    /// </summary>
    public static void SetLayer(this GameObject parent, int layer, bool includeChildren = true)
    {
        parent.layer = layer;
        if (includeChildren)
        {
            foreach (Transform t in parent.transform.GetComponentsInChildren<Transform>(true)) {
                t.gameObject.layer = layer;
            }
        }
    }

    /// <summary>
    /// Adds a box around the mesh bounds, its height scaled by heightFactor and its width and depth
    /// by widthFactor, so the touch area sits low and inside the outline.
    /// </summary>
    public static BoxCollider CreateBoxCollider(this GameObject gameObject, Mesh mesh, float heightFactor, float widthFactor)
    {
        var box = gameObject.AddComponent<BoxCollider>();
        box.center = mesh.bounds.center;
        box.size = Vector3.Scale(mesh.bounds.size, new Vector3(widthFactor, heightFactor, widthFactor));
        return box;
    }
}
