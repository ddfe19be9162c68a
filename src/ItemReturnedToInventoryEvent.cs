/*
 * Carries the OutsideFoodComponent being returned and, optionally, an array of piece entities. The
 * single-argument constructor leaves Pieces null, so handlers must check for null before using it.
 */
using UnityEngine;
using AlphaECS;

public class ItemReturnedToInventoryEvent {
    public IEntity[] Pieces;
    public OutsideFoodComponent OutsideFoodComponent;

    public ItemReturnedToInventoryEvent(OutsideFoodComponent outsideFoodComponent, IEntity[] pieces) {
        this.OutsideFoodComponent = outsideFoodComponent;
        this.Pieces = pieces;
    }

    public ItemReturnedToInventoryEvent(OutsideFoodComponent ingredientComponent) {
        this.OutsideFoodComponent = ingredientComponent;
    }
}
