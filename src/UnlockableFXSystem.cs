/*
 * Plays unlock and lock effects for unlockable entities and remembers per entity whether the
 * unlock has been seen. Entities with View, Unlockable, UnlockableFX and Animator components are
 * set up one frame after joining the group. HasSeen is loaded from PlayerPrefs and written back on
 * every change. Renderer visibility, unlock changes and animator enables are merged and throttled.
 * Each settled burst then runs one of four branches, and the Tween sequence is shared across those
 * runs.
 */
using AlphaECS;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class UnlockableFXSystem : AlphaECS.Unity.SystemBehaviour
{
    private IGroup unlockables;
    /// <summary>
    /// The suffix is appended to the entity Id to form the per-entity PlayerPrefs key.
    /// </summary>
    protected static class DataKeys
    {
        public static string HasSeen = "HasSeen";
    }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        unlockables = CreateGroup(
            typeof(AlphaECS.Unity.ViewComponent),
            typeof(UnlockableComponent),
            typeof(UnlockableFXComponent),
            typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // DelayFrame(1) runs each entity's setup one frame after the entity is added to the group.
        unlockables.OnAdd()
            .DelayFrame(1)
            .Subscribe(entity =>
            {
                var view = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
                var unlockable = entity.GetComponent<UnlockableComponent>();
                var fx = entity.GetComponent<UnlockableFXComponent>();
                var animator = entity.GetComponent<Animator>();
                // If no renderer is assigned, the first Renderer under the FX component is used,
                // inactive children included.
                if (fx.Renderer == null)
                {
                    fx.Renderer = fx.GetComponentInChildren<Renderer>(true);
                }
                var levelRequirementComponent =  entity.GetComponent<LevelRequirementComponent>();
                
                // This is shared across trigger runs so that a new unlocked sequence can kill the
                // one before it.
                DG.Tweening.Sequence sequence = null;

                // A stored 1 means seen; a missing key reads as 0, which means unseen. With Id 42,
                // for example, the key is "42HasSeen".
                fx.HasSeen.Value = PlayerPrefs.GetInt(entity.Id + DataKeys.HasSeen) == 1;
                
                fx.HasSeen
                    .DistinctUntilChanged()
                    .Subscribe(value =>
                    {
                        // The current value is written as 1 or 0 on each distinct change, so the
                        // loaded value and every later update persist.
                        var packed = fx.HasSeen.Value? 1 : 0;
                        PlayerPrefs.SetInt(entity.Id + DataKeys.HasSeen
                                , packed);
                    })
                    .AddTo(Disposer)
                    .AddTo(fx.Disposer);
                
                // ThrottleFrame(5) waits for five frames with no new signal and then runs once. A
                // visibility event and an animator enable in the same frame therefore cause a
                // single evaluation.
                fx.Renderer.OnBecameVisibleAsObservable().Select(_ => true)
                    .Merge(unlockable.IsUnlocked.DistinctUntilChanged())
                    .Merge(animator.OnEnableAsObservable().Select(_ => true))
                    .ThrottleFrame(5)
                    .Subscribe(_ =>
                    {
                        // Nothing is done while the animator is inactive. A later enable or
                        // visibility signal triggers a new evaluation.
                        if (!animator.isActiveAndEnabled)
                        {
                            return;
                        }

                        // A required level of 0 puts layer 1 into the Disabled state, if that
                        // state exists, and marks the entity seen.
                        if (levelRequirementComponent != null && levelRequirementComponent.RequiredLevel == 0)
                        {
                            if (animator.HasState(1, AnimatorStates.Disabled))
                            {
                                animator.Play(AnimatorStates.Disabled, 1, 0f);
                            }
                            fx.HasSeen.Value = true;
                        }
                        else if (unlockable.IsUnlocked.Value
                            && !fx.HasSeen.Value
                            && fx.Renderer.isVisible)
                        {
                            if (sequence != null)
                            {
                                sequence.Kill();
                            }
                            sequence = fx.UnlockableFX.GetUnlockedSequence(entity);

                            fx.HasSeen.Value = true;
                        }
                        else if (!unlockable.IsUnlocked.Value)
                        {
                            sequence = fx.UnlockableFX.GetLockedSequence(entity);
                            fx.HasSeen.Value = false;
                        }
                        else if (unlockable.IsUnlocked.Value)
                        {
                            if (animator.HasState(1, AnimatorStates.Disabled))
                            {
                                animator.Play(AnimatorStates.Disabled, 1, 0f);
                            }
                            fx.HasSeen.Value = fx.Renderer.isVisible || fx.HasSeen.Value;
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(fx.Disposer);
            })
            .AddTo(Disposer);
    }
}
