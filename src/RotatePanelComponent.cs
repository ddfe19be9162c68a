/*
 * Holds reactive center and target transforms, each exposed through a plain property, plus a
 * selection range, spacing and smoothing.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class RotatePanelComponent : ComponentBehaviour
{
    /// <summary>
    /// 被选中的食物
    /// </summary>
    public TransformReactiveProperty center = new TransformReactiveProperty();
    public Transform Center
    {
        get
        {
            return center.Value;
        }
        // Setting the property writes the reactive value, so subscribers to center are notified
        // when the value changes. Target works the same way.
        set
        {
            center.Value = value;
        }
    }

    /// <summary>
    /// 可互动的食物
    /// </summary>
    public TransformReactiveProperty target = new TransformReactiveProperty();
    public Transform Target
    {
        get
        {
            return target.Value;
        }
        set
        {
            target.Value = value;
        }
    }

    /// <summary>
    /// Min Max选择范围
    /// </summary>
    [MinMaxRange(-360, 360)]
    public RangedFloat range = new RangedFloat(0, 0);

    // 多少个物品时为一行,行距Width
    public int spacing = 30;
    // 平滑
    public float smooth = 5;
}
