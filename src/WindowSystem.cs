/*
 * Opens and closes window entities on click. When an entity with a window, an interactable, an
 * animator and a stage toggle joins the group, each non-null touch area flips IsOpen on click
 * while the entity is interactable. Every distinct IsOpen value is pushed to the animator's IsOpen
 * bool and to the toggle.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowSystem : SystemBehaviour
{
    private IGroup windowGroup;

    public override void Initialize(
        IEventSystem eventSystem,
        IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        windowGroup = CreateGroup(
            typeof(WindowComponent),
            typeof(InteractableComponent),
            typeof(Animator),
            typeof(StageToggle)
        );
    }

    public override void OnEnable()
    {
        base.OnEnable();

        windowGroup.OnAdd().Subscribe(entity => 
        {
            var window = entity.GetComponent<WindowComponent>();
            var interactable = entity.GetComponent<InteractableComponent>();
            var viewComponent = entity.GetComponent<ViewComponent>();
            var animator = entity.GetComponent<Animator>();
            var toggle = entity.GetComponent<StageToggle>();

            foreach (Transform t in interactable.TouchAreas) 
            {
                // Unassigned touch areas are skipped so the remaining ones are still wired.
                if (t == null) 
                {
                    continue;
                }

                // Clicks made while IsInteractable is false are filtered out and leave IsOpen
                // unchanged.
                t.OnPointerClickAsObservable().Where(_ => interactable.IsInteractable.Value).Subscribe(_ =>
                {
                    window.IsOpen.Value = !window.IsOpen.Value;
                }).AddTo(Disposer).AddTo(viewComponent.Disposer);
            }
            
            // Subscribing emits the current value too, so the animator and toggle start in sync
            // with IsOpen.
            window.IsOpen.DistinctUntilChanged().Subscribe(b =>
            {
                animator.SetBool(AnimatorParameters.IsOpen, b);
                toggle.IsOn = b;
            }).AddTo(Disposer).AddTo(viewComponent.Disposer);
        }).AddTo(Disposer);
    }
}
