using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using System.Collections.Generic;

/// <summary>
/// Inventory container component.
/// </summary>
public class InventoriesContainerComponent : ComponentBehaviour
{
    /// <summary>
    /// Scroll axes. Both may be set.
    /// </summary>
    public bool Vertical = true;

    public bool Horizontal;
    
    public BoolReactiveProperty IsOpen = new BoolReactiveProperty();

    public BoolReactiveProperty IsDragging = new BoolReactiveProperty();

    public MovementType MovementType;

    public InventoryLayoutComponent LeadInventory;

    public List<InventoryLayoutComponent> Inventories = new List<InventoryLayoutComponent>();

    public PointerType PointerType;

    public float DragMultiplier;

    /// <summary>
    /// Scales the scroll speed that carries on after release.
    /// </summary>
    public float IntertiaMultiplier;

    /// <summary>
    /// Inertia component amount of Bounce when it overscrolls.
    /// </summary>
    public float Elasticity = 0.1f;

    /// <summary>
    /// Inertia and Bounce
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("ContentBounds")]
    public Bounds ViewBounds;
}
