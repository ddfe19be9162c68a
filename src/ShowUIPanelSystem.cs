/*
 * Shows and hides UI panels that carry an InteractivePanel and a StageToggle, starting one frame
 * after each panel joins the group. Once the first camera entity arrives, a lookup of the panel's
 * operations is built. From then on, each camera state change may set the toggle's isOn, but only
 * while the panel is allowed to interact. Changes of isOn drive either an Animator's IsOn bool or
 * the CanvasGroup directly. A shared disposer cancels pending delayed steps when the panel is
 * shown again.
 */
using System;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class ShowUIPanelSystem : SystemBehaviour
{
    [Inject]
    public CameraEntities CameraEntities { get; set; }

    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }

    IGroup StageTogglePanels;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        StageTogglePanels = CreateGroup(typeof(InteractivePanel), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        StageTogglePanels.OnAdd().DelayFrame(1).Subscribe(entity => {
            var operations = new Dictionary<string, InteractiveOperation>();
            var interactive = entity.GetComponent<InteractivePanel>();
            var stageToggle = entity.GetComponent<StageToggle>();
            var canvasGroup = entity.GetComponent<CanvasGroup>();
            // The flag starts true, so panels without a StageTagComponent always react to camera
            // states. With a tag, it tracks whether the current step and stage are both listed in
            // the tag's state.
            var interact = true;
            if (entity.HasComponent<StageTagComponent>())
            {
                var stageTag = entity.GetComponent<StageTagComponent>();
                StageNavigationEntities.CurrentStepStage
                    .DistinctUntilChanged()
                    .Subscribe(c => {
                        interact = stageTag.State.Step.Contains(c.Step) && stageTag.State.Stage.Contains(c.Stage);
                    }).AddTo(Disposer).AddTo(stageTag.Disposer);
            }

            var animator = entity.GetComponent<Animator>();
            // An Animator that lacks the IsOn parameter is treated as absent, so the CanvasGroup
            // path is used instead.
            if (animator != null && !animator.HasParameter(AnimatorParameters.IsOn))
            {
                animator = null;
            }

            // Holds the next-frame show and delayed hide subscriptions, so that showing the panel
            // can cancel a hide still waiting on its timer.
            var delayDisposer = new CompositeDisposable();
            // Only the first camera entity this OnAdd stream yields is used.
            CameraEntities.OnAdd().First().Subscribe(nestedCameraEntity => {
                var cameraComponent = nestedCameraEntity.GetComponent<CameraComponent>();

                for (int k = 0; k < interactive.operations.Count; k++)
                {
                    // The key joins the operation's name and state as text. When two operations
                    // produce the same key, the first one is kept.
                    var key = interactive.operations[k].Name.AsString() + interactive.operations[k].state;
                    if (!operations.ContainsKey(key)) {
                        operations.Add(key, interactive.operations[k]);
                    }
                }

                cameraComponent.State
                    .DistinctUntilChanged()
                    .Where(_ => interact)
                    .Subscribe(state =>
                    {
                        // Cache when the camera is at a certain state
                        var key = string.Empty;
                        if (cameraComponent.CameraTarget.Value != null) {
                            // This key is built the same way as the operation keys, from the
                            // camera target's type and the new state. A match means the panel has
                            // an entry for that target in that state.
                            key = cameraComponent.CameraTarget.Value.Type.AsString() + state;
                        }
                        if (operations.ContainsKey(key))
                        {
                            var operation = operations[key];
                            if (operation.state == state)
                            {
                                stageToggle.isOn.Value = operation.isOn;
                            }
                        }
                    })
                    .AddTo(Disposer).AddTo(interactive.Disposer).AddTo(cameraComponent.Disposer);

                // Each change is ignored unless the entity has a CanvasGroup at that moment.
                stageToggle.isOn
                    .DistinctUntilChanged()
                    .Where(_ => entity.HasComponent<CanvasGroup>())
                    .Subscribe(b => {
                        // Do change state
                        if (b)
                        {
                            // Cancels any pending hide timer, so an earlier hide cannot deactivate
                            // the panel after it has been shown.
                            delayDisposer.Clear();
                            if (animator != null)
                            {
                                animator.SetBool(AnimatorParameters.IsOn, true);
                            }
                            else 
                            {
                                canvasGroup.gameObject.SetActive(true);
                                // Delay by a frame, just incase to sync appearance after animation, as activation of UI renders the next frame
                                Observable.NextFrame()
                                    .TakeWhile(_ => canvasGroup.gameObject.activeSelf)
                                    .Subscribe(_ => {
                                        canvasGroup.alpha = 1;
                                        canvasGroup.interactable = true;
                                        canvasGroup.blocksRaycasts = true;
                                    })
                                    .AddTo(Disposer).AddTo(interactive.Disposer).AddTo(cameraComponent.Disposer).AddTo(delayDisposer);
                            }
                        }
                        else
                        {
                            if (animator != null)
                            {
                                animator.SetBool(AnimatorParameters.IsOn, false);
                            }
                            else 
                            {
                                // Input is cut off at once. Setting alpha to 0 and deactivating
                                // waits 1 second when an AnimatorToggleComponent is present, and 0
                                // seconds otherwise.
                                canvasGroup.interactable = false;
                                canvasGroup.blocksRaycasts = false;
                                Observable.Timer(TimeSpan.FromSeconds(entity.HasComponent<AnimatorToggleComponent>() ? 1 : 0))
                                    .Subscribe(_ => {
                                        canvasGroup.alpha = 0;
                                        canvasGroup.gameObject.SetActive(false);
                                    })
                                    .AddTo(Disposer).AddTo(interactive.Disposer).AddTo(cameraComponent.Disposer).AddTo(delayDisposer);
                            }
                        }
                    })
                    .AddTo(Disposer).AddTo(interactive.Disposer).AddTo(cameraComponent.Disposer);
            }).AddTo(Disposer).AddTo(interactive.Disposer);
        }).AddTo(Disposer);
    }
}
