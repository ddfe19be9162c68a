/*
 * Keeps each pizza's cheese pieces in step with the pizza's state. While the pizza is not Done, a
 * cheese that is still under the pizza stores its position, rotation and scale relative to the
 * pizza. A cheese that is no longer under the pizza is put back under the sauce with those stored
 * values and the complete cheese mesh, unless another cheese already took that stored position, in
 * which case it is destroyed. Cheese is hidden below Baked and shown from Baked on, and its Melt
 * flag follows the state. The list of taken positions is emptied when the pizza reaches Done.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using System.Collections.Generic;

public class PizzaCheeseSystem : SystemBehaviour
{
    /// <summary>
    /// This mesh is given to a cheese when it is re-attached under the sauce.
    /// </summary>
    public Mesh CompleteCheeseMesh;

    private IGroup PizzaCheeseEntities;
    private IGroup PizzaEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        PizzaCheeseEntities = CreateGroup(typeof(TransformDataComponent), typeof(PizzaCheeseComponent),
            typeof(MeshFilter), typeof(Animator));
        PizzaEntities = CreateGroup(typeof(PizzaComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();


        PizzaEntities.OnAdd()
            .Subscribe(pizzaEntity =>
            {
                var pizzaComponent = pizzaEntity.GetComponent<PizzaComponent>();
                // Holds the stored local positions of cheese re-attached since the last Done.
                // List.Contains matches them exactly, using Vector3.Equals.
                List<Vector3> cheeseList = new List<Vector3>();

                // The child test runs only once, when the cheese entity is added. Cheese that is
                // not under this pizza at that moment is never handled by this pizza's
                // subscription.
                PizzaCheeseEntities.OnAdd()
                    .Where(cheeseEntity => cheeseEntity.GetComponent<PizzaCheeseComponent>().transform
                        .IsChildOf(pizzaComponent.transform))
                    .Subscribe(cheeseEntity =>
                    {
                        var transformPrefsComponent = cheeseEntity.GetComponent<TransformDataComponent>();
                        var cheeseComponent = cheeseEntity.GetComponent<PizzaCheeseComponent>();
                        var meshFilter = cheeseEntity.GetComponent<MeshFilter>();
                        var animator = cheeseEntity.GetComponent<Animator>();

                        pizzaComponent.State
                            .DistinctUntilChanged()
                            .Subscribe(state =>
                            {
                                // In Done, neither branch runs, so the cheese's transform and
                                // stored values are left unchanged.
                                if (state != PizzaState.Done)
                                {
                                    if (cheeseComponent.transform.IsChildOf(pizzaComponent.transform))
                                    {
                                        // These values are measured relative to the pizza, but the
                                        // else branch applies them as local values under the
                                        // sauce.
                                        transformPrefsComponent.LocalPosition =
                                            pizzaComponent.transform.InverseTransformPoint(cheeseComponent.transform
                                                .position);

                                        // The rotation is rebuilt from the cheese's forward and up
                                        // directions expressed in pizza space.
                                        var cheeseUp = pizzaComponent.transform.InverseTransformDirection(
                                            cheeseComponent.transform.up);
                                        var cheeseLookVector =
                                            pizzaComponent.transform.InverseTransformDirection(cheeseComponent
                                                .transform.forward);
                                        transformPrefsComponent.LocalRotation =
                                            Quaternion.LookRotation(cheeseLookVector, cheeseUp);

                                        // Each axis is a ratio of world scales. For example, a
                                        // cheese with lossy scale (2, 2, 2) on a pizza with (4, 4,
                                        // 4) stores (0.5, 0.5, 0.5).
                                        transformPrefsComponent.LocalScale = new Vector3(
                                            cheeseComponent.transform.lossyScale.x /
                                            pizzaComponent.transform.lossyScale.x,
                                            cheeseComponent.transform.lossyScale.y /
                                            pizzaComponent.transform.lossyScale.y,
                                            cheeseComponent.transform.lossyScale.z /
                                            pizzaComponent.transform.lossyScale.z);
                                    }
                                    else
                                    {
                                        // The first cheese to come back to a stored position keeps
                                        // it. A later one with the same position is destroyed, and
                                        // the return skips the visibility and animator steps for
                                        // it.
                                        if (cheeseList.Contains(transformPrefsComponent.LocalPosition))
                                        {
                                            Destroy(cheeseComponent.gameObject);
                                            return;
                                        }
                                        else
                                        {
                                            cheeseList.Add(transformPrefsComponent.LocalPosition);
                                        }

                                        meshFilter.mesh = CompleteCheeseMesh;
                                        // With worldPositionStays set to false, the local values
                                        // set next are used exactly as stored.
                                        cheeseComponent.transform.SetParent(pizzaComponent.PizzaSauce.transform, false);
                                        cheeseComponent.transform.localPosition = transformPrefsComponent.LocalPosition;
                                        cheeseComponent.transform.localRotation = transformPrefsComponent.LocalRotation;
                                        cheeseComponent.transform.localScale = transformPrefsComponent.LocalScale;
                                    }
                                }

                                // The cheese is hidden for every state before Baked and shown from
                                // Baked onward, Done included.
                                if (state < PizzaState.Baked )
                                {
                                    cheeseComponent.gameObject.SetActive(false);
                                }
                                else
                                {
                                    cheeseComponent.gameObject.SetActive(true);

                                }

                                // activeInHierarchy is also false when any parent is inactive, and
                                // in that case the animator is left untouched.
                                if (cheeseComponent.gameObject.activeInHierarchy)
                                {
                                    animator.enabled = true;
                                    if (state < PizzaState.Baked)
                                    {
                                        animator.SetBool("Melt", false);
                                    }
                                    else
                                    {
                                        animator.SetBool("Melt", true);
                                        // CrossFade with a duration of 0 jumps straight to
                                        // MeltCheese, so Done shows fully melted cheese at once.
                                        if (state == PizzaState.Done)
                                        {
                                            animator.CrossFade(AnimatorParameters.MeltCheese, 0);
                                        }
                                    }
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(pizzaComponent.Disposer)
                            .AddTo(cheeseComponent.Disposer);
                    })
                    .AddTo(Disposer)
                    .AddTo(pizzaComponent.Disposer);
                // Emptying the list on Done lets cheese claim stored positions again afterward.
                // The Where clause skips the clear when the list is already empty.
                pizzaComponent.State
                    .DistinctUntilChanged()
                    .Where(state => cheeseList.Count > 0 && state == PizzaState.Done)
                    .Subscribe(_ =>
                    {
                        cheeseList.Clear();
                    })
                    .AddTo(Disposer)
                    .AddTo(pizzaComponent.Disposer);
            })
            .AddTo(Disposer);
    }
}
