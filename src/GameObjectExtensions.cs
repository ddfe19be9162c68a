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
}
