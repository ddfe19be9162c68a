/*
 * Carries the one entity passed to its constructor in a public field.
 */
using UnityEngine;
using AlphaECS;

public class IngredientSliced {
    public IEntity Entity;

    public IngredientSliced (IEntity entity) {
        Entity = entity;
    }
}
