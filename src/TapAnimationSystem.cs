/*
 * Plays a tap animation on entities that have TapAnimation, Interactable, Animator and View
 * components. When such an entity joins the group, each non-null touch area gets a click
 * subscription. A click sets the animator bool named by Trigger, but only while the entity's
 * IsInteractable is true. Subscriptions go to both the system and view disposers, so disposing
 * either one stops them.
 */
using AlphaECS;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class TapAnimationSystem : AlphaECS.Unity.SystemBehaviour
{
    private IGroup tapAnimationGroup;
    
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        tapAnimationGroup = CreateGroup(typeof(TapAnimationComponent), typeof(InteractableComponent), typeof(Animator), typeof(AlphaECS.Unity.ViewComponent));
        
    }

    public override void OnEnable()
    {
        base.OnEnable();
        tapAnimationGroup
            .OnAdd()
            .Subscribe(entity =>
            {
                var tapAnimation = entity.GetComponent<TapAnimationComponent>();
                var interactable = entity.GetComponent<InteractableComponent>();
                var view = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
                var animator = entity.GetComponent<Animator>();

                // An entity with a null or empty Trigger gets no click handling at all. This check
                // runs once, when the entity is added.
                if (tapAnimation.Trigger == null || tapAnimation.Trigger.Length == 0)
                {
                    return;
                }

                // The parameter hash is computed once per entity and reused on every click.
                var triggerHash = Animator.StringToHash(tapAnimation.Trigger);

                foreach (var area in interactable.TouchAreas)
                {
                    if (area == null)
                    {
                        continue;
                    }
                    area.OnPointerClickAsObservable()
                        .Where(_ => interactable.IsInteractable.Value)
                        .Subscribe(_ =>
                        {
                            // The bool is only ever set to true here; nothing in this system
                            // resets it.
                            animator.SetBool(triggerHash, true);
                        })
                        .AddTo(Disposer)
                        .AddTo(view.Disposer);
                }
            }).AddTo(Disposer);
    }
}
