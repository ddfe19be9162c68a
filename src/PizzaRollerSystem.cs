/*
 * Drives a pizza-cutter wheel that follows slicing swipes once the pizza is done. For each back
 * button, pizza and roller entity that appear, it subscribes to slice progress and slice
 * completion events. Both handlers share the captured cut plane, the list of targets still being
 * sliced and a disposer for the pending hide timer. Progress places the wheel where the swipe
 * enters the pizza and locks the back button. Completion pushes the cut dough pieces apart and,
 * once nothing is mid-slice, parks and later hides the wheel and unlocks the back button.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class PizzaRollerSystem : SystemBehaviour {
    IGroup PizzaEntities;
    IGroup PizzaRollerEntities;
    IGroup BackButtonEntities;

    /// <summary>
    /// Radius of the pizza disc in world units, used to find where a cut line crosses its rim.
    /// </summary>
    public float Radius = 0.18f;

    /// <summary>
    /// Distance each cut dough piece is pushed off the cut plane, so two pieces on opposite sides
    /// end up 0.01 apart.
    /// </summary>
    const float Force = 0.005f;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        PizzaEntities = CreateGroup(typeof(PizzaComponent));
        PizzaRollerEntities = CreateGroup(typeof(PizzaRollerComponent), typeof(Animator));

        BackButtonEntities = CreateGroup(typeof(BackComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Subscriptions nest so the inner handlers exist only once a back button, a pizza and a
        // roller all exist; each inner one is also added to the Disposer of the back and pizza
        // components it depends on, so it ends when the system or either of them is disposed.
        BackButtonEntities.OnAdd().Subscribe(entity =>
        {
            BackComponent backComponent = entity.GetComponent<BackComponent>();
            Button backButton = backComponent.Toggle.GetComponent<Button>();
            StageToggle backToggle = backComponent.GetComponent<StageToggle>();

            PizzaEntities.OnAdd().Subscribe(pizzaEntity =>
            {
                PizzaComponent pizzaComponent = pizzaEntity.GetComponent<PizzaComponent>();

                PizzaRollerEntities.OnAdd().Subscribe(rollerEntity =>
                {
                    PizzaRollerComponent pizzaRoller = rollerEntity.GetComponent<PizzaRollerComponent>();
                    Animator animator = rollerEntity.GetComponent<Animator>();
                    // plane, slicingObjects and disposer are captured by both event handlers
                    // below: progress writes the cut plane that completion later reads to tell
                    // which side each piece lies on.
                    Plane plane = new Plane();
                    List<Transform> slicingObjects = new List<Transform>();
                    CompositeDisposable disposer = new CompositeDisposable();

                    // The wheel stays hidden until a swipe supplies pointer data.
                    pizzaRoller.gameObject.SetActive(false);

                    EventSystem.OnEvent<SliceProgressEvent>()
                        .Where(e => pizzaComponent.State.Value == PizzaState.Done)
                        .Subscribe(e =>
                        {
                            // Targets are tracked while their progress is below 1 and dropped once
                            // it reaches 1, so an empty list means no slice is under way.
                            if (e.Progress < 1)
                            {
                                if (e.Target != null && !slicingObjects.Contains(e.Target))
                                {
                                    slicingObjects.Add(e.Target);
                                }
                            }
                            else if (slicingObjects.Contains(e.Target))
                            {
                                slicingObjects.Remove(e.Target);
                            }

                            // While the animator runs, the wheel is already placed for the current
                            // cut, and events without pointer data carry no screen points, so only
                            // the first usable event of a cut positions it; the completion timer
                            // disables the animator again.
                            if (animator.isActiveAndEnabled)
                            {
                                return;
                            }
                            else if (e.Data == null)
                            {
                                return;
                            }

                            backButton.interactable = false;
                            backToggle.IsOn = false;

                            // Disposing the pending hide timer stops a finished cut from hiding
                            // the wheel while this new cut uses it.
                            disposer.Clear();

                            pizzaRoller.gameObject.SetActive(true);

                            // The swipe's screen points are projected onto a horizontal plane at
                            // the pizza's height; if either ray misses that plane the wheel is
                            // shown but not moved.
                            plane = new Plane(Vector3.up, pizzaComponent.transform.position);

                            Ray ray = e.Data.Camera.ScreenPointToRay(e.Data.Start);
                            float enter = 0;
                            if (plane.Raycast(ray, out enter))
                            {
                                Vector3 start = ray.GetPoint(enter);

                                ray = e.Data.Camera.ScreenPointToRay(e.Data.End);

                                if (plane.Raycast(ray, out enter))
                                {
                                    Vector3 end = ray.GetPoint(enter);
                                    Vector3 direction = Vector3.Normalize(end - start);

                                    // Replaces the ground plane with the vertical plane holding
                                    // the swipe line; its normal is horizontal and across the cut,
                                    // and the completion handler reuses it.
                                    plane = new Plane(start, start + Vector3.up, end);

                                    float progress = e.Progress;
                                    
                                    if (progress == 1) {
                                        return;
                                    }

                                    // Signed distance from the pizza centre to the cut plane,
                                    // which is its horizontal distance from the swipe line.
                                    float distance = plane.GetDistanceToPoint(pizzaComponent.transform.position);
                                    // Distance is signed, so its magnitude is compared with Radius;
                                    // when the cut misses the pizza the roller is set on the cut
                                    // plane opposite the pizza centre.
                                    if (Mathf.Abs(distance) > Radius)
                                    {
                                        start = pizzaComponent.transform.position - plane.normal * distance;
                                    }
                                    else
                                    {
                                        // p1 is the distance along the swipe from start to the
                                        // point nearest the centre, and p2 is half the chord
                                        // inside the disc. With Radius 0.18, start 0.5 from the
                                        // centre and distance 0.1: p1 = √0.24 ≈ 0.490, p2 =
                                        // √0.0224 ≈ 0.150, so d ≈ 0.340.
                                        float distancePoints = Vector3.Distance(start, pizzaComponent.transform.position);
                                        float p1 = Mathf.Sqrt(distancePoints * distancePoints - distance * distance);
                                        float p2 = Mathf.Sqrt(Radius * Radius - distance * distance);
                                        float d = p1 - p2;
                                        // The wheel advances d, to where the cut enters the rim;
                                        // from inside the disc d is negative, so it steps back to
                                        // that point.
                                        start += d * direction;
                                    }

                                    pizzaRoller.transform.position = start;
                                    // The wheel faces the swipe's end point, so it points along
                                    // the cut.
                                    pizzaRoller.transform.LookAt(end);

                                    // IsOn stays false while the cut is under way; the completion
                                    // handler sets it true when the wheel is parked.
                                    animator.SetBool(AnimatorParameters.IsOn, false);
                                    animator.enabled = true;
                                }
                            }
                        })
                        .AddTo(Disposer)
                        .AddTo(backComponent.Disposer)
                        .AddTo(pizzaComponent.Disposer)
                        .AddTo(pizzaRoller.Disposer);

                    EventSystem.OnEvent<SliceCompletedEvent>()
                        .Where(e => pizzaComponent.State.Value == PizzaState.Done)
                        .Subscribe(e =>
                        {
                            // A cut yielding a single entity is left in place; otherwise each
                            // dough piece moves by Force along the plane normal toward the side
                            // its collider centre lies on, and non-dough entities are skipped.
                            if (e.Entities.Length > 1)
                            {
                                foreach (IEntity sliceEntity in e.Entities)
                                {
                                    if (!sliceEntity.HasComponent<DoughComponent>())
                                    {
                                        continue;
                                    }

                                    // The collider centre is local, so it is converted to world
                                    // space through the first view transform before the side test,
                                    // and only that transform is moved.
                                    Transform t = sliceEntity.GetComponent<ViewComponent>().Transforms[0];
                                    Vector3 point = t.TransformPoint(sliceEntity.GetComponent<BoxCollider>().center);

                                    int sign = plane.GetSide(point) ? 1 : -1;
                                    t.position += sign * Force * plane.normal;
                                }
                            }

                            // Only when no target is still mid-slice does the wheel go back to its
                            // rest point at pizzaRoller.Position.
                            if (slicingObjects.Count == 0)
                            {
                                animator.SetBool(AnimatorParameters.IsOn, true);

                                pizzaRoller.transform.position = pizzaRoller.Position.position;

                                // After one second the animator and wheel are switched off;
                                // TakeWhile drops the callback once pizzaRoller is destroyed, and
                                // adding it to disposer lets the next cut cancel it.
                                Observable.Timer(TimeSpan.FromSeconds(1))
                                    .TakeWhile(_ => pizzaRoller != null)
                                    .Subscribe(_ =>
                                    {
                                        animator.enabled = false;
                                        pizzaRoller.gameObject.SetActive(false);
                                    })
                                    .AddTo(Disposer)
                                    .AddTo(disposer);

                                // The back button unlocks at once, a second before the wheel is
                                // hidden.
                                backButton.interactable = true;
                            }
                        })
                        .AddTo(Disposer)
                        .AddTo(backComponent.Disposer)
                        .AddTo(pizzaComponent.Disposer);
                })
                .AddTo(Disposer)
                .AddTo(backComponent.Disposer)
                .AddTo(pizzaComponent.Disposer);
            })
            .AddTo(Disposer)
            .AddTo(backComponent.Disposer);
        })
        .AddTo(Disposer);
    }
}
