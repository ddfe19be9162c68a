/*
 * True when bit number layer is set in the mask's value; layer 3 checks bit value 8.
 */
using UnityEngine;

public static class LayerMaskExtensions {
    public static bool Contains(this LayerMask mask, int layer) {
        return mask.value == (mask.value | (1 << layer));
    }
}
