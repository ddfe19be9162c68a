/*
 * Opens and closes the fridge and the panda pad from where the camera is aimed. The camera target
 * sets IsOpen, IsOpen drives the fridge animator, its interactability and the closing of the pad,
 * and the pad opens only once the camera has settled idle on the fridge. All of this is wired per
 * combination of fridge, camera and panda pad entity.
 */
using UnityEngine;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public class FridgeOpenCloseSystem : SystemBehaviour
{
    IGroup FridgeEntities;
    IGroup PandaPadEntities;

    [Inject]
    public CameraEntities CameraEntities { get; set; }

    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }
    public override void Initialize(IEventSystem eventSystem,
        IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        this.FridgeEntities = CreateGroup(typeof(InventoriesContainerComponent), typeof(Animator), typeof(InteractableComponent));
        this.PandaPadEntities = CreateGroup(typeof(PandaPadComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // CombineLatest emits once each group has produced an entity and again whenever any group
        // adds another, wiring a fresh set of subscriptions for each new combination; the empty
        // Subscribe below only activates the chain and the returned true is unused.
        FridgeEntities.OnAdd().CombineLatest(CameraEntities.OnAdd(), PandaPadEntities.OnAdd(), (fridgeEntity, nestedCameraEntity, pandaPadEntity) =>
        {
            var fridgeComponent = fridgeEntity.GetComponent<InventoriesContainerComponent>();
            var animator = fridgeEntity.GetComponent<Animator>();

            var cameraComponent = nestedCameraEntity.GetComponent<CameraComponent>();

            var c = pandaPadEntity.GetComponent<PandaPadComponent>();
            var pandaPadAnimator = pandaPadEntity.GetComponent<Animator>();

            var interactableComponent = fridgeEntity.GetComponent<InteractableComponent>();

            cameraComponent.CameraTarget
                .DistinctUntilChanged()
                .Where(ct => ct != null)
                .Subscribe(t =>
                {
                    if (t.Type == CameraTargetTag.Fridge)
                    {
                        fridgeComponent.IsOpen.Value = true;
                    }
                    else
                    {
                        fridgeComponent.IsOpen.Value = false;
                    }
                })
                .AddTo(Disposer)
                .AddTo(fridgeComponent.Disposer)
                .AddTo(cameraComponent.Disposer);

            fridgeComponent.IsOpen
                .DistinctUntilChanged()
                .Subscribe(b =>
                {
                    // The fridge animator is enabled before the parameter is set, so opening or
                    // closing plays even if it had been disabled.
                    animator.enabled = true;
                    animator.SetBool(AnimatorParameters.IsOn, b);

                    // The pad closes as soon as the fridge closes but opens only through the
                    // idle-state subscription below, so it stays shut while the camera is still
                    // travelling to the fridge.
                    if (!b)
                    {
                        pandaPadAnimator.SetBool(AnimatorParameters.IsOpen, b);
                    }

                    interactableComponent.IsInteractable.Value = b;
                })
                .AddTo(Disposer)
                .AddTo(fridgeComponent.Disposer)
                .AddTo(c.Disposer);

            cameraComponent.State
                .DistinctUntilChanged()
                .Where(state => state == CameraState.Idle && cameraComponent.CameraTarget.Value != null && cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Fridge)
                .Subscribe(_ => 
                {
                    pandaPadAnimator.SetBool(AnimatorParameters.IsOpen, true);
                })
                .AddTo(Disposer)
                .AddTo(c.Disposer);

            return true;
        })
        .Subscribe()
        .AddTo(Disposer);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Clearing the shared Disposer ends every subscription added to it, including the
        // CombineLatest chain, so a later OnEnable wires everything anew.
        Disposer.Clear();
    }
}
