/*
 * Carries an inventory entity, set by the constructor, in a public field.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class DragOutsideEnd {
    public IEntity Inventory;

    public DragOutsideEnd (IEntity inventory) {
        Inventory = inventory;
    }
}
