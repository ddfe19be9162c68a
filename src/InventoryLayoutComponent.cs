/*
 * Layout data for an inventory. Hidden reactive values hold the constraint, columns, rows and
 * column/row. Visible reactive values hold spacing and offset. It also stores an original
 * position, a movement type, a reactive global inventory, a switch that disables layout control,
 * and content bounds.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
/// <summary>
/// Inventory layout component.
/// </summary>
public class InventoryLayoutComponent : ComponentBehaviour
{
    [HideInInspector]
    public ConstraintReactiveProperty Constraint = new ConstraintReactiveProperty();

    [HideInInspector]
    public IntReactiveProperty Columns = new IntReactiveProperty();

    [HideInInspector]
    public IntReactiveProperty Rows = new IntReactiveProperty();

    [HideInInspector]
    public Vector3ReactiveProperty ColumnRow = new Vector3ReactiveProperty();

    public Vector3ReactiveProperty Spacing = new Vector3ReactiveProperty();

    public Vector3ReactiveProperty Offset = new Vector3ReactiveProperty();

    [HideInInspector]
    public Vector3 OriginalPosition;

    public MovementType MovementType;

    public GlobalInventoryReactiveProperty Inventory;

    public bool DisableLayoutControl;

    public Bounds ContentBounds;
}
