/*
 * Component holding a root transform, an offset, camera targets and two reactive flags: IsClosed
 * starts true and IsOrdering starts false.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class FoodMenuComponent : AlphaECS.Unity.ComponentBehaviour
{
    public UnityEngine.Transform Root;
    public Vector3 Offset;
    public CameraTarget[] CameraTargets;

    public BoolReactiveProperty IsClosed = new BoolReactiveProperty(true);
    public BoolReactiveProperty IsOrdering = new BoolReactiveProperty();
}
