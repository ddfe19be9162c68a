/*
 * Holds the skewer rocker object reference and has no behaviour.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

/// <summary>
/// 控制摇把的旋转
/// </summary>
public class SkewerRotateComponent : ComponentBehaviour
{
    public GameObject SkewerRocker;
}
