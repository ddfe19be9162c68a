/*
 * Defines the abstract asset type that builds a tween sequence for a target entity from a data
 * entity, and the timing and easing options passed to it.
 */
using System;
using UnityEngine;
using DG.Tweening;
using AlphaECS;

[Serializable]
public abstract class SequenceDelegate : ScriptableObject
{
    public abstract Sequence GetSequence(ISystem system, Sequence parentSequence, IEntity sequenceTarget,
        IEntity sequenceData, SequenceOptions options);
}

[Serializable]
public class SequenceOptions
{
    public float Duration;
    public float Delay;
    public Ease EaseType;
    public bool CompleteOnKill;
}
