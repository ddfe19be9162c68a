/*
 * Holds the oven door and button objects, a reactive open flag that starts false, and the light.
 * The old lowercase field names still load.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using UnityEngine.Serialization;

/// <summary>
/// 烤箱的组件
/// </summary>
public class OvenComponent : ComponentBehaviour
{
    [FormerlySerializedAs("ovenDoor")]
    public GameObject OvenDoor;
    [FormerlySerializedAs("ovenButton")]
    public GameObject OvenButton;
    public BoolReactiveProperty IsOpen = new BoolReactiveProperty();

    public OvenLight Light;
}
