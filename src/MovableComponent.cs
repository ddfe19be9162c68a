/*
 * Holds a DOTween Sequence, which is null until assigned, and a reactive property for the current
 * movable target.
 */
using AlphaECS;
using DG.Tweening;
using UniRx;
using AlphaECS.Unity;
using UnityEngine;

public class MovableComponent : AlphaECS.Unity.ComponentBehaviour
{
    public Sequence Sequence;
    public MovableTargetReactiveProperty MovableTarget = new MovableTargetReactiveProperty();
}
