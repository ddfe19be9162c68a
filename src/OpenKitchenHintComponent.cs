/*
 * Holds a CameraTargetTag and a reactive IsHinting flag that starts false.
 */
using AlphaECS;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;

public class OpenKitchenHintComponent : AlphaECS.Unity.ComponentBehaviour
{
    public CameraTargetTag Tag;
    public BoolReactiveProperty IsHinting = new BoolReactiveProperty();
}
