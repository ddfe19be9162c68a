/*
 * Abstract asset that supplies locked and unlocked tween sequences for a target entity, plus a
 * ShouldComplete flag.
 */
using DG.Tweening;
using AlphaECS;
using UnityEngine;

public abstract class UnlockableFX : ScriptableObject
{
    public bool ShouldComplete;

    public abstract Sequence GetLockedSequence(IEntity target);

    public abstract Sequence GetUnlockedSequence(IEntity target);
}
