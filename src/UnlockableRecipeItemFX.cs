/*
 * Plays animator states on layer 1 from their start instead of tweening. The locked sequence plays
 * "Enabling" and the unlocked one plays "Disabling". Both return an empty sequence, or null with a
 * warning when there is no animator.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AlphaECS;
using AlphaECS.Unity;

[CreateAssetMenu(menuName = "Unlockable FX/Recipe Item")]
public class UnlockableRecipeItemFX : UnlockableFX
{
    public Vector3 TargetScale = Vector3.one;

    public override Sequence GetLockedSequence(IEntity target)
    {
        if (!target.HasComponent<Animator>())
        {
            Debug.LogWarning("No animator found for transition " + name);
            return null;
        }

        var animator = target.GetComponent<Animator>();

        // Skipped while the object is inactive in the hierarchy; the empty sequence is returned
        // either way.
        if (animator.gameObject.activeInHierarchy)
        {
            animator.Play("Enabling", 1, 0f);
        }

        return DOTween.Sequence();
    }

    public override Sequence GetUnlockedSequence(IEntity target)
    {
        if (!target.HasComponent<Animator>())
        {
            Debug.LogWarning("No animator found for transition " + name);
            return null;
        }

        var animator = target.GetComponent<Animator>();

        if (animator.gameObject.activeInHierarchy)
        {
            animator.Play("Disabling", 1, 0f);
        }

        return DOTween.Sequence();
    }
}
