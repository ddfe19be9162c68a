using AlphaECS;
using UnityEngine;
using UniRx;
using AlphaECS.Unity;

/// <summary> TransformDataComponent is used to store Transform state data </summary>
public class TransformDataComponent : AlphaECS.Unity.ComponentBehaviour
{
    public TransformReactiveProperty Parent;
    public Vector3 LocalPosition;
    public Quaternion LocalRotation;
    public Vector3 LocalScale;
}
