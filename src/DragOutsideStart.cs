/*
 * Carries one entity, set by the constructor, in a public mutable field.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class DragOutsideStart {
    public IEntity Entity;

    public DragOutsideStart (IEntity entity) {
        Entity = entity;
    }
}
