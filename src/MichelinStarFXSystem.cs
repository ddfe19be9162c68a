/*
 * Sets each star display's animator to the star count the player has already seen, then raises it
 * to the full count at a chosen stage of the award sequence. Entities are handled one frame after
 * they join the group. A display whose animator is inactive waits for its first enable. A display
 * whose trigger is None instead waits for its parent animator to reach the interactable state
 * after BackToTable.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class MichelinStarFXSystem : SystemBehaviour
{
    #region Private (Variables)

    [Inject]
    StreamSystem StreamSystem { get; set; }
    [Inject]
    GameDataSystem GameDataSystem { get; set; }

    IGroup michelinStarFX;

    /// <summary>
    /// Full-path hash of the interactable state in the base layer, compared against the parent
    /// animator's state events.
    /// </summary>
    int interactableHash = Animator.StringToHash($"{FoodMenuLayerStrings.BaseLayer}.{AnimatorCommands.Interactable.AsString()}");

    #endregion

    #region SystemBehaviour

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        michelinStarFX = CreateGroup(typeof(Animator), typeof(MichelinStarComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        michelinStarFX
            .OnAdd()
            .DelayFrame(1)
            .Subscribe(entity =>
            {
                MichelinStarComponent michelinStar = entity.GetComponent<MichelinStarComponent>();
                Animator animator = entity.GetComponent<Animator>();

                // Setup needs an active animator, so an inactive one is deferred to its first
                // OnEnable only.
                if (animator.isActiveAndEnabled)
                {
                    OnFXEnabled(animator, michelinStar);
                }
                else
                {
                    animator
                    .OnEnableAsObservable()
                    .FirstOrDefault()
                    .Subscribe(_ => OnFXEnabled(animator, michelinStar))
                    .AddTo(Disposer)
                    .AddTo(michelinStar.Disposer);
                }
            })
            .AddTo(Disposer);
    }

    private void OnFXEnabled(Animator animator, MichelinStarComponent michelinStar)
    {
        // An unseen award shows one star fewer until its trigger. Example: Amount 3 not yet seen
        // gives 2; Amount 0 not seen gives -1, which is raised to 0 below.
        int starAmount = GameDataSystem.AwardsSeen.Contains(michelinStar.Amount.Value) ? michelinStar.Amount.Value : michelinStar.Amount.Value - 1;

        if (starAmount < 0)
        {
            starAmount = 0;
        }

        // The state for that count is played at once on layer 0 only if the layer has it; the
        // Stars parameter below is set in every case.
        if (animator.HasState(0, MichelinStars.Level[starAmount]))
        {
            animator.Play(MichelinStars.Level[starAmount], 0);
        }

        animator.SetInteger(AnimatorParameters.Stars, starAmount);

        // None means the display follows its parent animator: it updates after BackToTable,
        // once the parent reaches the interactable base state.
        if (michelinStar.FXTrigger == AwardProgress.None)
        {
            // get animator above
            Animator parentAnimator = michelinStar.transform.parent.GetComponent<Animator>();

            // Besides the system and the component, this subscription also ends with the parent
            // animator's GameObject.
            StreamSystem.MichelinStarAwardStream
                .Where(evt => evt.Progress == AwardProgress.BackToTable)
                .Subscribe(_ =>
                {
                    // Each BackToTable opens a fresh one-shot wait, so the count updates once per
                    // sequence, on the parent's next entry into the interactable state.
                    EventSystem.OnEvent<AnimatorStateEvent>()
                        .Where(
                            evt => evt.Animator == parentAnimator &&
                            evt.State == AnimatorState.Enter &&
                            evt.PathHash == interactableHash
                        )
                        .FirstOrDefault()
                        .ObserveOnMainThread()
                        .Subscribe(_2 =>
                        {
                            // Amount is read at update time, so the display takes the level that
                            // is current then.
                            animator.SetInteger(AnimatorParameters.Stars, michelinStar.Amount.Value);
                        })
                        .AddTo(Disposer)
                        .AddTo(michelinStar.Disposer);
                })
                .AddTo(Disposer)
                .AddTo(michelinStar.Disposer)
                .AddTo(parentAnimator);
        }
        else
        {
            // Any other trigger updates the count on every event whose stage matches it, with no
            // one-shot limit.
            StreamSystem.MichelinStarAwardStream
                .Where(evt => evt.Progress == michelinStar.FXTrigger)
                .Subscribe(_ =>
                {
                    animator.SetInteger(AnimatorParameters.Stars, michelinStar.Amount.Value);
                })
                .AddTo(Disposer)
                .AddTo(michelinStar.Disposer);
        }
    }

    #endregion
}
