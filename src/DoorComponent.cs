/*
 * Holds a reactive open flag, a knocked flag and enter, wait and exit anchor transforms.
 */
using UnityEngine;
using UniRx;
using AlphaECS.Unity;

public class DoorComponent : ComponentBehaviour
{
    public BoolReactiveProperty IsOpen;

    public bool IsKnocked;

    public Transform EnterAnchor;

    public Transform WaitAnchor;

    public Transform ExitAnchor;
}
