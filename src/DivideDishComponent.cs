/*
 * Stores a divide count, 4 by default, and center, container and input-anchor transforms as
 * reactive properties. Each is wrapped by a plain property that reads and writes its Value, so
 * assigning through a wrapper notifies subscribers.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
/// <summary>
/// Divide dish component.
/// </summary>
public class DivideDishComponent : ComponentBehaviour
{
    public IntReactiveProperty count = new IntReactiveProperty(4);
    public TransformReactiveProperty center = new TransformReactiveProperty();
    public TransformReactiveProperty container = new TransformReactiveProperty();
    public TransformReactiveProperty inputAnchor = new TransformReactiveProperty();

    public Transform Center
    {
        get { return center.Value; }
        set { center.Value = value; }
    }

    public Transform Container
    {
        get { return container.Value; }
        set { container.Value = value; }
    }


    public Transform InputAnchor
    {
        get { return inputAnchor.Value; }
        set { inputAnchor.Value = value; }
    }

    /// <summary>
    /// The setter applies no limit, so zero or negative counts are stored unchanged.
    /// </summary>
    public int Count
    {
        get { return count.Value; }
        set { count.Value = value; }
    }
}
