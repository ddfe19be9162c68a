/*
 * Drives each seated customer's head and mouth toward the food piece currently selected for them,
 * and turns the catch and bite into animator parameters and events. Eaters are entities with a
 * view, an EaterComponent, an Animator and a CharacterComponent. As each joins the group, its
 * Animator and EaterComponent are appended to two lists kept in step with the group's entity
 * order. Every frame Update measures each eater's mouth-to-food offset to set mouth opening, neck
 * angles and the catch flag. A TryCatchFoodEvent turns a caught piece into a bite: a particle, a
 * FoodEatenEvent, a hidden piece and a cleared selection on all eaters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class EatingSystem: SystemBehaviour
{
    private AlphaECS.Group eaters;
    /// <summary>
    /// Bounds for the NeckX and NeckY animator parameters; eased neck targets are mapped into this
    /// range and neck values are clamped to it.
    /// </summary>
    private static RangedFloat NeckXRange = new RangedFloat(-1, 1);
    private static RangedFloat NeckYRange = new RangedFloat(-1, 1);

    /// <summary>
    /// Food-to-mouth offset range that Update maps onto the neck range before easing.
    /// </summary>
    public RangedFloat FoodXRange;
    public RangedFloat FoodYRange;
    /// <summary>
    /// Multiplies Time.deltaTime to give the per-frame SmoothStep fraction that moves Mouth toward
    /// MouthTarget.
    /// </summary>
    public float MouthUpdateSpeed = 10;
    /// <summary>
    /// Parallel to animators and to eaters.Entities: index i in each list refers to the same
    /// entity, which Update relies on.
    /// </summary>
    List<EaterComponent> eaterComponents = new List<EaterComponent>();
    List<Animator> animators = new List<Animator>();

    [Inject]
    SeatedCustomers seatedCustomers { get; set; }


    public override void Initialize(
        AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        eaters =
            CreateGroup(
                new Type[]
                {typeof (AlphaECS.Unity.ViewComponent), typeof (EaterComponent), typeof (Animator), typeof(CharacterComponent)});
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // A newly seated customer starts from zero flavour and affection levels, and the animator
        // is pushed the same zeros with Pay cleared so no state from a previous visit remains.
        seatedCustomers.OnAdd().Subscribe(
            entity =>
            {
                var eater = entity.GetComponent<EaterComponent>();
                var animator = entity.GetComponent<Animator>();

                eater.FoodEaten.Clear();
                eater.SpicyLevel = 0;
                eater.PepperLevel = 0;
                eater.SaltyLevel = 0;
                eater.SourLevel = 0;
                eater.CurrentAffectionLevel.Value = 0;
                eater.TotalAffectionLevel.Value = 0;

                animator.SetInteger(AnimatorParameters.SpicyLevel, eater.SpicyLevel);
                animator.SetInteger(AnimatorParameters.PepperLevel, eater.PepperLevel);
                animator.SetInteger(AnimatorParameters.SourLevel, eater.SourLevel);
                animator.SetInteger(AnimatorParameters.SaltyLevel, eater.SaltyLevel);
                animator.SetInteger(AnimatorParameters.CurrentAffectionLevel, eater.CurrentAffectionLevel.Value);
                animator.SetInteger(AnimatorParameters.TotalAffectionLevel, eater.TotalAffectionLevel.Value);
                animator.SetBool(AnimatorParameters.Pay, false);
            }).AddTo(Disposer);

        EventSystem.OnEvent<TryCatchFoodEvent>().Subscribe(
            evt =>
            {
                var entity = evt.Entity;

                var eater = entity.GetComponent<EaterComponent>();
                var animator = entity.GetComponent<Animator>();

                // A bite needs both a piece caught by Update and a selection still in place;
                // otherwise the event is ignored.
                if (eater.CaughtFood == null || eater.SelectedFood.Value == null) return;

                animator.SetBool(AnimatorParameters.Eat, true);
                animator.SetBool(AnimatorParameters.CatchFood, false);
                eater.IsReady.Value = false;

                var particle = eater.BiteParticle;

                // Without a bite particle the handler stops here, so no FoodEatenEvent is
                // published and the piece stays active.
                if (particle == null) return;

                var foodPart = eater.SelectedFood.Value.GetComponent<DishPartComponent>();

                var instance = PrefabFactory.Instantiate(particle, transform, true);
                instance.transform.position = eater.CaughtFood.position;

                var particleComponent = instance.GetComponent<ParticleColorComponent>();
                particleComponent.Color.Value = new MinMaxGradient(foodPart.Color);

                // The particle instance is destroyed two seconds after it is spawned.
                Object.Destroy(instance, 2f);

                EventSystem.Publish(new FoodEatenEvent(entity, foodPart));

                eater.CaughtFood.gameObject.SetActive(false);

                var dish = eater.SelectedFood.Value.GetComponent<DishPartComponent>().ParentDish;

                // The dish counts as finished once every one of its parts has been hidden; the
                // event goes out on the next frame, and because the subscription is tied to the
                // dish's disposer it is dropped if the dish is disposed first.
                if (dish.DishParts.All(dp => !dp.gameObject.activeSelf))
                {
                    Observable.NextFrame().Subscribe(
                        _ => EventSystem.Publish(new FinishedEatingDishEvent(dish))
                    ).AddTo(Disposer).AddTo(dish.Disposer);
                }

                // Every eater shares the same selection, so a bite by one clears the caught and
                // selected food on all of them.
                eaters.Entities.Select(e => e.GetComponent<EaterComponent>()).ForEachRun(
                    e =>
                    {
                        e.CaughtFood = null;
                        e.SelectedFood.Value = null;
                    }
                );


            }).AddTo(Disposer);


        eaters.OnAdd().Subscribe(
            entity =>
            {
                var view = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
                var eater = entity.GetComponent<EaterComponent>();
                var animator = entity.GetComponent<Animator>();
                var character = entity.GetComponent<CharacterComponent>();

                // Appended in the same order the group adds entities, so these lists line up with
                // eaters.Entities.
                animators.Add(animator);
                eaterComponents.Add(eater);

                eater.TotalAffectionLevel.DistinctUntilChanged().Subscribe(
                    value =>
                    {
                        animator.SetInteger(AnimatorParameters.TotalAffectionLevel, value);
                    }
                ).AddTo(Disposer).AddTo(view.Disposer);

                // On entering Swallow, the eater's flavour and affection levels are pushed to the
                // animator and the Swallow flag is reset.
                EventSystem.OnEvent<AnimatorStateEvent>()
                    .Where(
                        evt => evt.Animator == animator && evt.State == AnimatorState.Enter &&
                               evt.PathHash == CharacterStates.Swallow)
                    .ObserveOnMainThread()
                    .Subscribe(
                        _ =>
                        {
                            animator.SetInteger(AnimatorParameters.CurrentAffectionLevel,
                                eater.CurrentAffectionLevel.Value);
                            animator.SetInteger(AnimatorParameters.SpicyLevel, eater.SpicyLevel);
                            animator.SetInteger(AnimatorParameters.PepperLevel, eater.PepperLevel);
                            animator.SetInteger(AnimatorParameters.SourLevel, eater.SourLevel);
                            animator.SetInteger(AnimatorParameters.SaltyLevel, eater.SaltyLevel);
                            animator.SetBool(AnimatorParameters.Swallow, false);
                        }
                    )
                    .AddTo(view.Disposer).AddTo(animator);

                
                EventSystem.OnEvent<AnimatorStateEvent>()
                    .Where(
                        evt => evt.Animator == animator && evt.State == AnimatorState.Exit &&
                               evt.PathHash == CharacterStates.Swallow)
                    .ObserveOnMainThread()
                    .Subscribe(
                        _ =>
                        {
                            animator.SetBool(AnimatorParameters.Swallow, false);
                        }
                    )
                    .AddTo(view.Disposer).AddTo(animator);
                


                // Entering None or Swallow makes the eater ready again after a bite set IsReady to
                // false.
                EventSystem.OnEvent<AnimatorStateEvent>()
                    .Where(
                        evt => evt.Animator == animator && evt.State == AnimatorState.Enter &&
                               (evt.PathHash == CharacterStates.None || evt.PathHash == CharacterStates.Swallow)

                    )
                    .ObserveOnMainThread()
                    .Subscribe(
                        _ =>
                        {
                            eater.IsReady.Value = true;
                        }
                    )
                    .AddTo(view.Disposer).AddTo(animator);


                // FollowFood is true only while food is selected and the eater is ready; this
                // subscription and the IsReady one below each check the other value so either
                // change can turn it on. Losing the selection also sends MouthTarget to 0.
                eater.SelectedFood.DistinctUntilChanged().Subscribe(
                    food =>
                    {
                        if (food == null)
                        {
                            animator.SetBool(AnimatorParameters.FollowFood, false);
                        }
                        else
                        {
                            if (eater.IsReady.Value)
                            {
                                animator.SetBool(AnimatorParameters.FollowFood, true);
                            }
                        }

                        if (food == null)
                        {
                            eater.MouthTarget = 0;
                        }
                    }
                ).AddTo(view.Disposer);

                eater.IsReady.DistinctUntilChanged().Subscribe(
                    b =>
                    {
                        if (b == false)
                        {
                            animator.SetBool(AnimatorParameters.FollowFood, false);
                        }
                        else
                        {
                            if (eater.SelectedFood.Value != null)
                            {
                                animator.SetBool(AnimatorParameters.FollowFood, true);
                            }
                            
                        }
                    }
                ).AddTo(view.Disposer);

                eater.Mouth.DistinctUntilChanged().Subscribe(
                    mouth => { animator.SetFloat(AnimatorParameters.Mouth, mouth); }
                ).AddTo(view.Disposer).AddTo(Disposer);
            }
        ).AddTo(Disposer);


        eaters.OnPreRemove().Subscribe(
            entity =>
            {
                // The index is looked up before removal so the matching entries in both parallel
                // lists can be removed.
                var index = eaters.Entities.IndexOf(entity);
                eaterComponents.RemoveAt(index);
                animators.RemoveAt(index);
            }
        ).AddTo(Disposer);
    }


    void Update()
    {
        // Eaters are handled only while the base layer is in the Follow or SitIdle state.
        for (int i = 0; i < eaters.Entities.Count; i++)
        {
           
            var state = animators[i].GetCurrentAnimatorStateInfo(animators[i].GetLayerIndex(CharacterLayers.BaseLayer));

            if (state.fullPathHash != CharacterStates.Follow && state.fullPathHash != CharacterStates.SitIdle)
            {
                continue;
            }


            Vector3 foodPointFromSurface = Vector3.zero;
            var isInFoodRangeX = false;
            var isInFoodRangeY = false;

            var partState = animators[i].GetCurrentAnimatorStateInfo(animators[i].GetLayerIndex(CharacterLayers.Body));

            // The offset is measured from the live mouth point until a piece is caught, then from
            // the mouth position saved at the catch, to the world-space centre of the selected
            // food's bounds.
            if (eaterComponents[i].SelectedFood.Value != null)
            {
                foodPointFromSurface = (eaterComponents[i].CaughtFood == null
                    ? eaterComponents[i].MouthPoint.position
                    : eaterComponents[i].MouthPosition) -
                                       eaterComponents[i].SelectedFood.Value.transform.TransformPoint(eaterComponents[i]
                                           .SelectedFood.Value.Bounds.center);

                var distanceX = Mathf.Abs(foodPointFromSurface.x);
                var distanceY = Mathf.Abs(foodPointFromSurface.y);

                // A piece is within reach only when both axis distances are at or under the
                // minimum of that axis's eat range.
                isInFoodRangeX = distanceX <= eaterComponents[i].XEatRange.MinValue;
                isInFoodRangeY = distanceY <= eaterComponents[i].YEatRange.MinValue;

                if (!isInFoodRangeX || !isInFoodRangeY)
                {
                    if (eaterComponents[i].CaughtFood != null)
                    {
                        eaterComponents[i].CaughtFood = null;
                    }

                    // Mouth opening follows whichever axis lies further outside its minimum.
                    // InverseLerp from Max to Min gives 0 at the far edge and 1 at the near edge:
                    // with an X range of 0.5 to 2 and distanceX 1.25, MouthTarget is 0.5.
                    if (distanceX - eaterComponents[i].XEatRange.MinValue >
                        distanceY - eaterComponents[i].YEatRange.MinValue)
                    {
                        eaterComponents[i].MouthTarget =
                            Mathf.InverseLerp(eaterComponents[i].XEatRange.MaxValue,
                                eaterComponents[i].XEatRange.MinValue, distanceX);
                    }
                    else
                    {
                        eaterComponents[i].MouthTarget =
                            Mathf.InverseLerp(eaterComponents[i].YEatRange.MaxValue,
                                eaterComponents[i].YEatRange.MinValue, distanceY);
                    }
                }
                else
                {
                    // On reaching range, the mouth position is stored and the piece becomes
                    // CaughtFood once; later frames with the same piece skip this block.
                    if (eaterComponents[i].CaughtFood != eaterComponents[i].SelectedFood.Value.transform)
                    {
                        eaterComponents[i].MouthPosition = eaterComponents[i].MouthPoint.position;
                        eaterComponents[i].CaughtFood = eaterComponents[i].SelectedFood.Value.transform;

                        eaterComponents[i].MouthTarget = 0;
                    }
                }
            }
            else
            {
                if (eaterComponents[i].CaughtFood != null)
                {
                    eaterComponents[i].CaughtFood = null;
                }
            }


            // Mathf.SmoothStep clamps its fraction to 0..1, so Mouth moves part of the way toward
            // MouthTarget each frame and never past it.
            eaterComponents[i].Mouth.Value = Mathf.SmoothStep(eaterComponents[i].Mouth.Value,
                eaterComponents[i].MouthTarget, Time.deltaTime * MouthUpdateSpeed);


            var neckX = animators[i].GetFloat(AnimatorParameters.NeckX);
            var neckY = animators[i].GetFloat(AnimatorParameters.NeckY);

            // Y is negated so the neck's vertical sign runs opposite to the world-space offset.
            var targetX = foodPointFromSurface.x;
            var targetY = -foodPointFromSurface.y;

            // The X neck moves when the piece is out of Y reach, or when the target lies on the
            // other side of the current neck value or further out. The offset is normalised over
            // FoodXRange, eased with InOutCubic into -1..1, then approached by SmoothStep and
            // clamped. Example: FoodXRange -2..2 and targetX 0 give 0.5, which eases to 0.
            if (!isInFoodRangeY || (Mathf.Sign(targetX) != Mathf.Sign(neckX) ||
                                    Mathf.Abs(targetX) > Mathf.Abs(neckX)))
            {
                var valueX = Mathf.InverseLerp(FoodXRange.MinValue, FoodXRange.MaxValue, targetX);
                targetX = DOVirtual.EasedValue(NeckXRange.MinValue, NeckXRange.MaxValue, valueX,
                    Ease.InOutCubic);

                neckX = Mathf.SmoothStep(neckX, targetX, Time.deltaTime * eaterComponents[i].FollowSpeed);
                neckX = Mathf.Clamp(neckX, NeckXRange.MinValue, NeckXRange.MaxValue);
            }

            // Same treatment for the Y neck, gated by X reach.
            if (!isInFoodRangeX || (Mathf.Sign(targetY) != Mathf.Sign(neckY) ||
                                    Mathf.Abs(targetY) > Mathf.Abs(neckY)))
            {
                var valueY = Mathf.InverseLerp(FoodYRange.MinValue, FoodYRange.MaxValue, targetY);
                targetY = DOVirtual.EasedValue(NeckYRange.MinValue, NeckYRange.MaxValue, valueY,
                    Ease.InOutCubic);

                neckY = Mathf.SmoothStep(neckY, targetY, Time.deltaTime * eaterComponents[i].FollowSpeed);
                neckY = Mathf.Clamp(neckY, NeckYRange.MinValue, NeckYRange.MaxValue);
            }

            animators[i].SetFloat(AnimatorParameters.NeckX, neckX);
            animators[i].SetFloat(AnimatorParameters.NeckY, neckY);

            // CatchFood is set only on a frame where it was false; on the next frame with it
            // already true, the else branch clears it. Setting it also snaps the mouth shut.
            if (eaterComponents[i].CaughtFood != null && !animators[i].GetBool(AnimatorParameters.CatchFood))
            {
                animators[i].SetBool(AnimatorParameters.CatchFood, true);
                eaterComponents[i].Mouth.Value = 0;
                eaterComponents[i].MouthTarget = 0;
            }
            else
            {
                animators[i].SetBool(AnimatorParameters.CatchFood, false);
            }
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Cleared on disable so a later enable rebuilds the parallel lists from group additions
        // without duplicates.
        eaterComponents.Clear();
        animators.Clear();
    }

    float ClampValue(float value, float minCompare, float minValue, float maxCompare, float maxValue)
    {
        // The upper check runs first, so a value above maxCompare returns maxValue even when the
        // bounds overlap.
        if (value > maxCompare)
        {
            return maxValue;
        }

        if (value < minCompare)
        {
            return minValue;
        }

        return value;
    }

    
}
