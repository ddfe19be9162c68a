/*
 * Describes one inventory item: its ingredient and substitute objects, food type, a reactive
 * column/row position starting at zero, a priority and a script-activation flag.
 */
using UnityEngine;
using UniRx;
using AlphaECS.Unity;

/// <summary>
/// Inventory item component.
/// </summary>
public class InventoryItemComponent : ComponentBehaviour
{
    public GameObject Ingredient;

	public GameObject Substitute;

    public FoodType FoodType;

    public Vector3ReactiveProperty ColumnRow = new Vector3ReactiveProperty(Vector3.zero);

	public int Priority;
    
    public bool SetActiveViaScript;

}
