/*
 * Links camera-target entities to the first camera. Touching an interactable target, or switching
 * on its stage toggle, makes it the camera's target. Camera state decides which targets accept
 * input. Target subscriptions are created inside the first camera's callback, so nothing is wired
 * until a camera entity exists. While the camera is transitioning, every target is made
 * non-interactable. When the camera goes idle, interactivity is recomputed from the type of its
 * current target.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using Zenject;

public class CameraInteractableSystem : SystemBehaviour
{
    #region Fields

    DG.Tweening.Sequence Sequence;

    #endregion

    #region Properties
    
    [Inject]
    public CameraEntities Cameras { get; set; }
    
    IGroup CameraTargets { get; set; }
    
    #endregion

    #region Public Methods

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        CameraTargets = CreateGroup(typeof(InteractableComponent), typeof(CameraTarget));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // First() keeps only the first camera added, and any later camera entities are ignored by
        // this system.
        Cameras.OnAdd().First().Subscribe(entity =>
        {
            var cameraComponent = entity.GetComponent<CameraComponent>();
            
            CameraTargets.OnAdd().Subscribe(cameraTargetEntity =>
            {
                var interactable = cameraTargetEntity.GetComponent<InteractableComponent>();
                var target = cameraTargetEntity.GetComponent<CameraTarget>();
                var interactionToggler = cameraTargetEntity.GetComponent<EnablerComponent>();
                
                if (cameraTargetEntity.HasComponent<StageToggle>())
                {
                    var toggle = cameraTargetEntity.GetComponent<StageToggle>();
                    
                    // Each change of the toggle to true is handled once. The toggle is reset to
                    // false on the next frame, so it behaves like a momentary button and can fire
                    // again.
                    toggle.isOn.DistinctUntilChanged().Where(b => b).Subscribe(_ =>
                    {
                        // The camera target changes only if the target currently accepts input.
                        // The toggle is reset either way.
                        if (interactable.IsInteractable.Value)
                        {
                            cameraComponent.CameraTarget.Value = target;
                        }
                        
                        Observable.NextFrame().Where(__ => toggle.IsOn).Subscribe(__ =>
                        {
                            toggle.IsOn = false;
                        }).AddTo(Disposer).AddTo(toggle.Disposer);
                    }).AddTo(Disposer).AddTo(toggle.Disposer);
                }
                
                // A target without touch areas can still be reached through its stage toggle. The
                // toggle is wired above, before this early return.
                if (interactable.TouchAreas == null || interactable.TouchAreas.Length <= 0)
                {
                    return;
                }
                
                for (var i = 0; i < interactable.TouchAreas.Length; i++)
                {
                    // Null slots in the array are skipped, and the remaining touch areas are still
                    // wired.
                    if (interactable.TouchAreas[i] == null)
                    {
                        continue;
                    }
                    
                    // IsInteractable is read at click time, so later state changes gate
                    // subscriptions that already exist.
                    interactable.TouchAreas[i].OnPointerClickAsObservable().Where(_ => interactable.IsInteractable.Value).Subscribe(_ =>
                    {
                        cameraComponent.CameraTarget.Value = target;
                    }).AddTo(Disposer).AddTo(interactable.Disposer);
                }
            }).AddTo(Disposer).AddTo(cameraComponent.Disposer);
            
            // StartWith ensures the current state is handled as soon as the subscription is made.
            // DistinctUntilChanged drops the duplicate if State also replays its value.
            cameraComponent.State.StartWith(cameraComponent.State.Value).DistinctUntilChanged().Subscribe(state =>
            {
                if (state == CameraState.Idle)
                {
                    // CameraTarget.Value must be non-null whenever the camera is idle.
                    var isOverview = cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Overview;
                    
                    // Only entities already in the group at the moment of the state change are
                    // updated.
                    foreach (var cameraTargetEntity in CameraTargets.Entities)
                    {
                        var interactable = cameraTargetEntity.GetComponent<InteractableComponent>();
                        var target = cameraTargetEntity.GetComponent<CameraTarget>();

                        // For example, with the camera on the Overview target, every target
                        // becomes interactable. With it on any other target, only Overview and
                        // Cleaning targets stay interactable.
                        interactable.IsInteractable.Value = isOverview || target.Type == CameraTargetTag.Overview || target.Type == CameraTargetTag.Cleaning;
                    }
                }
                
                if (state == CameraState.Transitioning)
                {
                    foreach (var cameraTargetEntity in CameraTargets.Entities)
                    {
                        var interactable = cameraTargetEntity.GetComponent<InteractableComponent>();
                        interactable.IsInteractable.Value = false;
                    }
                }
            }).AddTo(Disposer).AddTo(cameraComponent.Disposer);
            
        }).AddTo(Disposer);
    }

    #endregion
}
