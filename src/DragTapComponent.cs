/*
 * Holds drag-and-tap settings: a drag plane, constraint box, ceiling collider, two layer masks and
 * flip tuning. It also holds reactive Dragging, Tapping and Target state.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 用于拖动某物，比如说食材作为一个组件存在
/// </summary>
public class DragTapComponent : ComponentBehaviour
{
    public DragPlane DragPlane;
    public BoxCollider ConstrainArea;
    public bool Drag;
    public bool Tap;
    public Collider Ceiling;
    /// <summary>
    /// -1 sets every bit, so LayerMask matches all layers by default. ConstrainMask starts at 0,
    /// which matches no layer until it is set.
    /// </summary>
    public LayerMask LayerMask = -1;
    public LayerMask ConstrainMask = 0;

    /// <summary>
    /// 震动幅度
    /// </summary>
    public float FlipPower = 0.15f;
    /// <summary>
    /// 震动时长
    /// </summary>
    public float FlipDuration = 0.3f;

    [Header("State")]
    /// <summary>
    /// 是否正在拖动
    /// </summary>
    public BoolReactiveProperty Dragging = new BoolReactiveProperty();
    /// <summary>
    /// 是否正在被点击
    /// </summary>
    public BoolReactiveProperty Tapping = new BoolReactiveProperty();
    public TransformReactiveProperty Target = new TransformReactiveProperty();
}
