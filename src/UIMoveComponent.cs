/*
 * Declares a serializable reactive UIMoveCorner property and a UI move component. The component
 * holds a start axis, dismiss flag, corner (default UpperRight), range (default -236.25 to 89,
 * limits ±300) and duration (0–3).
 */
using AlphaECS.Unity;
using System;
using UnityEngine;
using UniRx;

[Serializable]
public class UIMoveCornerReactiveProperty : ReactiveProperty<UIMoveCorner>
{
    public UIMoveCornerReactiveProperty()
    {
    }
    public UIMoveCornerReactiveProperty(UIMoveCorner initialValue)
        : base(initialValue)
    {
    }
}
public class UIMoveComponent : ComponentBehaviour
{
    public UIMoveAxis StartAxis;
    public bool DismissOnClick;
    public UIMoveCornerReactiveProperty Corner = new UIMoveCornerReactiveProperty(UIMoveCorner.UpperRight);

    [MinMaxRange(-300, 300)] public RangedFloat Range = new RangedFloat(-236.25f, 89);

    [Range(0, 3)] public float Duration = 1;
}
