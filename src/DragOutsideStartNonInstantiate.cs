/*
 * Same shape as DragOutsideStart, with one entity field set by the constructor, but it is a
 * distinct type.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class DragOutsideStartNonInstantiate {
    public IEntity Entity;

    public DragOutsideStartNonInstantiate (IEntity entity) {
        Entity = entity;
    }
}
