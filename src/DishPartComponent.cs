/*
 * One part of a dish: a back reference to its DishComponent, selection and ready flags, bounds, a
 * reactive list of pieces, a grey colour and a constraint mask starting at 0, meaning no layers.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// Dish part component.
/// </summary>
public class DishPartComponent : ComponentBehaviour
{
    public DishComponent ParentDish;
    public BoolReactiveProperty IsSelected = new BoolReactiveProperty();
    public BoolReactiveProperty IsReady = new BoolReactiveProperty();
    public Bounds Bounds;
    public ReactiveCollection<Transform> Pieces = new ReactiveCollection<Transform>();
    public Color Color = Color.gray;
    public LayerMask ConstrainMask = 0;

}
