/*
 * True only when the data names this target, its current parent, and equal position, rotation and
 * local scale; Unity's == on these types tolerates tiny differences.
 */
using UnityEngine;

public static class VertexsDataExtensions {
    public static bool SameAs(this VertexsData data, Transform target) {
        if (data.Target == target &&
            data.Parent == target.parent &&
            data.Position == target.position &&
            data.Rotation == target.rotation &&
            data.LocalScale == target.localScale) {
            return true;
        }

        return false;
    }
}
