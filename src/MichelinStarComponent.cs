/*
 * Holds an integer reactive Amount and an AwardProgress reference named FXTrigger.
 */
using DG.Tweening;
using Fabric;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;
using AlphaECS;

public class MichelinStarComponent : AlphaECS.Unity.ComponentBehaviour
{
    public IntReactiveProperty Amount;
    public AwardProgress FXTrigger;
}
