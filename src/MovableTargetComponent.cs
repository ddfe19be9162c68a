/*
 * Describes a move target with a MovableComponent reference, a TargetTransform and a sequence
 * delegate with default options. It also has ActiveOnStart and ActiveOnComplete flags, both true
 * by default.
 */
using UnityEngine;
using AlphaECS;
using DG.Tweening;
using AlphaECS.Unity;

public class MovableTargetComponent : AlphaECS.Unity.ComponentBehaviour
{
    public MovableComponent movableComponent;
    public Transform TargetTransform;
    public SequenceDelegate SequenceDelegate;
    public SequenceOptions SequenceOptions = new SequenceOptions();

    public bool ActiveOnStart = true;
    public bool ActiveOnComplete = true;
}
