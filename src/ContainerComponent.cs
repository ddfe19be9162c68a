/*
 * Holds a container's origin, plane, Min and Max bounds and two shape curves. Shape defaults to a
 * flat curve equal to 1 from 0 to 1; ShapeX has no default curve in code.
 */
using AlphaECS.Unity;
using UnityEngine;

public class ContainerComponent : ComponentBehaviour
{
    public Transform Origin;
    public Plane Plane;
    public AnimationCurve Shape = new AnimationCurve(
                                     new Keyframe(0, 1),
                                     new Keyframe(1, 1));

    public AnimationCurve ShapeX;

    public float Min;
    public float Max;
    /// <summary>
    /// 物体的容器
    /// </summary>
    public Transform Container;
}
