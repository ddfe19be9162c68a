/*
 * Picks the nearest or farthest of several transforms or positions from a given transform.
 * Candidates are sorted by squared distance, which orders them the same as distance without
 * needing a square root. Empty input gives null for transforms and Vector3.zero for positions.
 */
using System.Linq;
using UnityEngine;

public static class TransformExtensions {
    public static Transform FindClosestTransform(
        this Transform mainTransform,
        params Transform[] array) {
        return
            array
            .OrderBy(target => (target.position - mainTransform.position).sqrMagnitude)
            .FirstOrDefault();
    }

    public static Transform FindFarthestTransform(
        this Transform mainTransform,
        params Transform[] array) {
        return
            array
            .OrderBy(target => (target.position - mainTransform.position).sqrMagnitude)
            .Reverse()
            .FirstOrDefault();
    }

    public static Vector3 FindClosestPosition(
        this Transform mainTransform, bool isLocal = false,
        params Vector3[] array) {
        // isLocal compares candidates against localPosition, so they are treated as coordinates in
        // the parent's space.
        if (isLocal) {
            return
                 array
                .OrderBy(position => (position - mainTransform.localPosition).sqrMagnitude)
                .FirstOrDefault();
        }
        else {
            return
                 array
                .OrderBy(position => (position - mainTransform.position).sqrMagnitude)
                .FirstOrDefault();
        }
    }

    public static Vector3 FindFarthestPosition(
        this Transform mainTransform, bool isLocal = false,
        params Vector3[] array) {
        if (isLocal) {
            return
                array
                .OrderBy(position => (position - mainTransform.localPosition).sqrMagnitude)
                .Reverse()
                .FirstOrDefault();
        }
        else {
            return
                array
                .OrderBy(position => (position - mainTransform.position).sqrMagnitude)
                .Reverse()
                .FirstOrDefault();
        }
    }
}
