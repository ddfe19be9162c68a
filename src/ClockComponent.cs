/*
 * Holds reactive hour and minute values, the two hand transforms and one offset per hand.
 */
using UnityEngine;
using UniRx;
using AlphaECS.Unity;
/// <summary>
/// Clock component.
/// </summary>
public class ClockComponent : ComponentBehaviour
{
    public IntReactiveProperty Hour;
    public IntReactiveProperty Minute;
    public Transform HourHand;
    public Transform MinuteHand;

    public float HourOffset;
    public float MinuteOffset;
}
