/*
 * Stores circular layout settings around a center transform: distance 475, angle 30, offset 0 and
 * clockwise true by default. Each setting is a reactive property wrapped by a plain property that
 * reads and writes its Value, so assigning through the wrapper notifies that property's
 * subscribers.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
/// <summary>
/// Circular layout component.
/// </summary>
public class CircularLayoutComponent : ComponentBehaviour
{
    /// <summary>
    /// Parameterless command; Execute pushes a Unit to its subscribers, separate from any change to
    /// the layout values.
    /// </summary>
    public ReactiveCommand rearrangeCommand = new ReactiveCommand();

    public TransformReactiveProperty center = new TransformReactiveProperty();

    public FloatReactiveProperty distance = new FloatReactiveProperty(475);

    public FloatReactiveProperty angle = new FloatReactiveProperty(30);

    public FloatReactiveProperty offset = new FloatReactiveProperty();

    public BoolReactiveProperty isClockwise = new BoolReactiveProperty(true);

    public Transform Center
    {
        get { return center.Value; }
        set { center.Value = value; }
    }

    public float Distance
    {
        get { return distance.Value; }
        set { distance.Value = value; }
    }

    public float Angle
    {
        get { return angle.Value; }
        set { angle.Value = value; }
    }

    public float Offset
    {
        get { return offset.Value; }
        set { offset.Value = value; }
    }

    public bool IsClockwise
    {
        get { return isClockwise.Value; }
        set { isClockwise.Value = value; }
    }
}
