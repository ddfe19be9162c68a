/*
 * Holds one inventory's data: item material, icon parent and colour, an intact flag that starts
 * true, and reactive item and icon prefabs. It also keeps item lists in several forms and a
 * reactive link to an OutsideFoodComponent container, which starts null.
 */
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

/// <summary>
/// Inventory component.
/// </summary>
public class InventoryComponent : ComponentBehaviour
{
	public Material ItemMaterial;

    /// <summary>
    /// Private but serialized, so it can be set in the Inspector while other classes cannot reach
    /// it.
    /// </summary>
    [SerializeField]
    private Transform IconParent;

	public BoolReactiveProperty Intact = new BoolReactiveProperty(true);

	public Color IconColor = Color.white;

	public GameObjectReactiveProperty ItemPrefab = new GameObjectReactiveProperty();

	public GameObjectReactiveProperty IconPrefab = new GameObjectReactiveProperty();

    [HideInInspector]
    public List<string> SerializedItems = new List<string>();

    public List<SerializedItemType> ItemTypes = new List<SerializedItemType>();

    [HideInInspector]
    public List<IEntity> ItemEntities = new List<IEntity>();

    public List<string> ItemData = new List<string>();

    public ReactiveProperty<OutsideFoodComponent> ItemContainer = new ReactiveProperty<OutsideFoodComponent>();
}
