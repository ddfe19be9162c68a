/*
 * Stores data only: reactive Target and Container transforms, which notify subscribers when they
 * change, plus an input anchor and a Vector3 offset.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// Add dish component.
/// </summary>
public class AddDishComponent : ComponentBehaviour
{
    public TransformReactiveProperty Target = new TransformReactiveProperty();
    public TransformReactiveProperty Container = new TransformReactiveProperty();
    public InputAnchorComponent InputAnchor;
    public Vector3 Offset;
}
