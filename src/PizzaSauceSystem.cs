/*
 * Ties the sauce layer on the pizza to the pizza's preparation state. For each pizza and sauce
 * entity that appear, it copies the bump height once, then keeps three subscriptions. A colour
 * change fills the whole sauce mesh when nothing is painted yet, and coverage above
 * CompletePercentage during kneading advances the pizza to AddedSauce. Each state change resets,
 * freezes, tints or reshapes the sauce. The colour rule and the state handler both read and write
 * the MeshFilter's mesh colours.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using System.Linq;
using System;

public class PizzaSauceSystem : SystemBehaviour {
    IGroup PizzaEntities;
    IGroup PizzaSauceEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        PizzaEntities = CreateGroup(typeof(PizzaComponent));
        PizzaSauceEntities = CreateGroup(typeof(DeformableSauceComponent), typeof(PizzaSauceComponent), typeof(MeshFilter));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        PizzaEntities.OnAdd().Subscribe(pizzaEntity =>
        {
            PizzaComponent pizzaComponent = pizzaEntity.GetComponent<PizzaComponent>();

            PizzaSauceEntities.OnAdd().Subscribe(pizzaSauceEntity =>
            {
                DeformableSauceComponent deformableSauce = pizzaSauceEntity.GetComponent<DeformableSauceComponent>();
                PizzaSauceComponent pizzaSauce = pizzaSauceEntity.GetComponent<PizzaSauceComponent>();
                MeshFilter meshFilter = pizzaSauceEntity.GetComponent<MeshFilter>();

                // Copied once when the entity appears; later changes to the source value are not
                // carried over.
                pizzaSauce.BumpHeight = deformableSauce.BumpHeight;

                deformableSauce.Color
                    .DistinctUntilChanged()
                    .Where(color =>
                    {
                        // The fill applies only while interactive and while every mesh colour is
                        // clear; a mesh with no colours also passes, since All is true on an empty
                        // array, and choosing clear itself never fills.
                        return deformableSauce.Interactive && color != Color.clear && meshFilter.mesh.colors.All(c => c == Color.clear);
                    })
                    .Subscribe(color =>
                    {
                        // The new colour is written to the working mesh, then copied to the
                        // rendered and preview meshes so all three match.
                        for (int i = 0; i < deformableSauce.CurrentMesh.colors.Length; i++)
                        {
                            deformableSauce.CurrentMesh.colors[i] = color;
                        }

                        meshFilter.mesh.colors = deformableSauce.CurrentMesh.colors;
                        deformableSauce.PreviewMesh.colors = deformableSauce.CurrentMesh.colors;
                    })
                    .AddTo(Disposer)
                    .AddTo(deformableSauce.Disposer);

                deformableSauce.CurrentPercentage
                    .DistinctUntilChanged()
                    .Where(p => p > pizzaSauce.CompletePercentage && pizzaComponent.State.Value == PizzaState.KneadDough)
                    .Subscribe(p =>
                        {
                            pizzaComponent.State.Value = PizzaState.AddedSauce;
                        })
                        .AddTo(Disposer)
                        .AddTo(deformableSauce.Disposer)
                        .AddTo(pizzaComponent.Disposer);

                pizzaComponent.State
                    .DistinctUntilChanged()
                    .Subscribe(state =>
                    {
                        switch (state)
                        {
                            case PizzaState.Raw:
                                {
                                    pizzaSauce.gameObject.SetActive(false);
                                }
                                // Raw returns instead of breaking, so the SetActive(true) after
                                // the switch does not show the sauce again.
                                return;
                            case PizzaState.KneadDough:
                                {
                                    // Clearing the colour and forcing Origin, which notifies even
                                    // if the state is already Origin, resets the sauce for a new
                                    // round of painting.
                                    deformableSauce.Color.Value = Color.clear;
                                    deformableSauce.State.SetValueAndForceNotify(SauceState.Origin);
                                    pizzaSauce.gameObject.SetActive(true);
                                }
                                break;
                            case PizzaState.Done:
                                {
                                    // Done freezes painting and fills unpainted vertices with the
                                    // average painted colour.
                                    deformableSauce.Interactive = false;
                                    deformableSauce.State.SetValueAndForceNotify(SauceState.Idle);

                                    // FirstOrDefault takes only the next LateUpdate tick, so the
                                    // fill runs once, later in the frame than the Idle change.
                                    Observable.EveryLateUpdate()
                                        .FirstOrDefault()
                                        .Subscribe(_ =>
                                        {
                                            Mesh mesh = meshFilter.mesh;
                                            // Unpainted means exactly Color.clear. With painted
                                            // colours (1,0,0,1) and (0,0,1,1) the fill is
                                            // (0.5,0,0.5,0), its alpha set to 0; if nothing is
                                            // painted, cs is empty and the mesh is left unchanged.
                                            Color[] cs = mesh.colors.Where(col => col != Color.clear).ToArray();
                                            if (cs != null && cs.Length > 0)
                                            {
                                                Color color = new Color( cs.Average(col => col.r), cs.Average(col => col.g), cs.Average(col => col.b), 0);
                                                Color[] cls = new Color[mesh.colors.Length];

                                                for (int i = 0; i < mesh.colors.Length; i++)
                                                {
                                                    cls[i] = mesh.colors[i] == Color.clear ? color : mesh.colors[i];
                                                }

                                                mesh.colors = cls;
                                            }
                                        })
                                        .AddTo(Disposer)
                                        .AddTo(deformableSauce.Disposer);
                                }
                                break;
                            default:
                                {
                                    // Every other state re-enables painting and sets the sauce to
                                    // its Previous state.
                                    deformableSauce.Interactive = true;
                                    deformableSauce.State.SetValueAndForceNotify(SauceState.Previous);

                                    // Relies on enum order: every state from Baked onward is
                                    // multiplied again by BakedColorChangeValue each time such a
                                    // state arrives.
                                    if (state >= PizzaState.Baked)
                                    {
                                        // Color times float scales all four channels: with
                                        // BakedColorChangeValue 0.8, (1,0.5,0,1) becomes
                                        // (0.8,0.4,0,0.8).
                                        Color[] cls = new Color[meshFilter.mesh.colors.Length];

                                        for (int i = 0; i < meshFilter.mesh.colors.Length; i++)
                                        {
                                            cls[i] = meshFilter.mesh.colors[i] * pizzaSauce.BakedColorChangeValue;
                                        }

                                        meshFilter.mesh.colors = cls;
                                    }

                                    if (state == PizzaState.Baked)
                                    {
                                        // Only on Baked itself, vertices whose normals face down
                                        // are reset to their origin position raised 0.01, while
                                        // upward-facing ones keep the painted deformation;
                                        // OriginMesh needs at least as many vertices as
                                        // PreviewMesh.
                                        Vector3[] vs = deformableSauce.PreviewMesh.vertices;
                                        Vector3[] ns = deformableSauce.PreviewMesh.normals;
                                        Vector3 normal = 0.01f * Vector3.up;

                                        for (int i = 0; i < vs.Length; i++)
                                        {
                                            if (Vector3.Dot(ns[i], Vector3.up) < 0)
                                            {
                                                vs[i] = deformableSauce.OriginMesh.vertices[i] + normal;
                                            }
                                        }

                                        deformableSauce.PreviewMesh.vertices = vs;
                                        // The working mesh is replaced by one built from the
                                        // adjusted preview, so later edits start from the baked
                                        // shape.
                                        deformableSauce.CurrentMesh = new SimpleMesh(deformableSauce.PreviewMesh);

                                        meshFilter.mesh.vertices = vs;
                                    }
                                }
                                break;
                        }

                        // Every state but Raw ends with the sauce shown.
                        pizzaSauce.gameObject.SetActive(true);
                    })
                    .AddTo(Disposer)
                    .AddTo(pizzaComponent.Disposer)
                    .AddTo(pizzaSauce.Disposer);
            })
            .AddTo(Disposer)
            .AddTo(pizzaComponent.Disposer);
        })
        .AddTo(Disposer);
    }
}
