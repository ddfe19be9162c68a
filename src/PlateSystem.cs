/*
 * Handles each entity carrying a plate component and a stage toggle. While the toggle is on, eaten
 * food and sauce particle hits dye nearby mesh vertices. At Step4 the toggle is turned off and, if
 * the plate sits at a seat, a pooled simple plate takes over its dyed colors. Both dye sources
 * only set a shared tint color and tint position, and one subscription on that position does all
 * the painting. Turning the toggle on resets the mesh to gray and aims the plate's move-to-table
 * target at the ordering customer's seat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Random = UnityEngine.Random;

public class PlateSystem : AlphaECS.Unity.SystemBehaviour
{
    private AlphaECS.IGroup plates;
    private AlphaECS.IGroup seats;
    private AlphaECS.IGroup foodMenus;

    /// <summary>
    /// Radius in mesh local units around a tint position within which vertices are dyed; both dye
    /// sources hand over local-space positions.
    /// </summary>
    public float MaxDyeingDistance = 0.02f;

    public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        this.plates = base.CreateGroup(typeof(PlateComponent), typeof(StageToggle));
        this.seats = base.CreateGroup(typeof(SeatComponent));
        this.foodMenus = base.CreateGroup(typeof(FoodOrderComponent));
    }

	public override void OnEnable()
	{
        base.OnEnable();

        this.plates.OnAdd().Subscribe((Action<AlphaECS.IEntity>) (entity =>
        {
            var plate = entity.GetComponent<PlateComponent>();
            var toggle = entity.GetComponent<StageToggle>();

            var viewComponent = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
            var plateTransform = viewComponent.Transforms[0];

            // tintColor and tintPosition are per-plate state captured by every handler below: a
            // source sets the color first, then writing the position runs the painter
            // synchronously with that color.
            var tintColor = Color.gray;
            var tintPosition = new Vector3ReactiveProperty();

            SimplePlateComponent simplePlate = null;
            // Two simple plates are made up front, hidden and parented under this system, and
            // reused at Step4 instead of instantiating new ones.
            for (int i = 0; i < 2; i++)
            {
                var go = base.PrefabFactory.Instantiate(plate.SimplePlatePrefab, this.transform, true);
                simplePlate = go.GetComponent<SimplePlateComponent>();

                plate.SimplePlates.Add(simplePlate);
                go.SetActive(false);
            }

            // DistinctUntilChanged means the same position written twice in a row paints once;
            // Skip(1) drops the first value that passes the filter, which is the property's
            // initial zero vector when the toggle is already on at subscription.
            tintPosition
                .DistinctUntilChanged()
                .Where(_ => toggle.IsOn && plate.MeshRenderer != null && plate.MeshFilter != null)
                .Skip(1)
                .Subscribe(position =>
                {
                    var mesh = plate.MeshFilter.mesh;
                    var colors = mesh.colors;

                    var allVertices = mesh.vertices;
                    for (int i = 0; i < allVertices.Length; i++)
                    {
                        var vertex = allVertices[i];
                        // Vertex positions and the tint position are both in mesh local space, so
                        // the distance compares like with like.
                        if (Vector3.Distance(vertex, position) < MaxDyeingDistance)
                        {
                            // Reset writes opaque gray and every painted vertex gets alpha 0
                            // below, so this test only matches vertices unpainted since the last
                            // reset; those take the tint outright while painted ones are blended.
                            if (colors[i] == Color.gray)
                            {
                                colors[i] = tintColor;
                            }
                            else
                            {
                                colors[i] = colors[i].Blend(tintColor);
                            }

                            colors[i].a = 0;
                        }
                    }

                    // mesh.colors hands back a copy, so the edited array must be assigned back to
                    // take effect.
                    mesh.colors = colors;
                })
                .AddTo(this.Disposer)
                .AddTo(viewComponent.Disposer);

            // visual with foodcolor when it ate
            this.EventSystem.OnEvent<FoodEatenEvent>()
                .Where(e => plate.gameObject.activeSelf && e.Food.transform.IsChildOf(plateTransform) && plate.MeshRenderer != null && plate.MeshFilter != null)
                .Subscribe(e =>
                {
                    tintColor = e.Food.Color;

                    var vertices = plate.MeshFilter.mesh.vertices;
                    for (int i = 0; i < 3; i++)
                    {
                        // Integer Random.Range excludes the upper bound, so the index stays inside
                        // the array; each of the three writes paints its neighborhood at once.
                        var index = Random.Range(0, vertices.Length);
                        tintPosition.Value = vertices[index];
                    }
                })
                .AddTo(this.Disposer)
                .AddTo(viewComponent.Disposer);

            // visual with sauce color when it is hit with sauce
            var collisionEvents = new List<ParticleCollisionEvent>();
            // Caches the particle system per colliding object so GetComponent runs once per sauce
            // emitter; cleared at Step4.
            var recordedParticleSystems = new Dictionary<GameObject, ParticleSystem>();
            // ThrottleFirst lets through at most one sauce hit per second and ignores the rest of
            // that second's hits.
            plateTransform
                .OnParticleCollisionAsObservable()
                .Where(go => toggle.IsOn && plate.MeshRenderer != null && plate.MeshFilter != null && go.layer == LayerUtilities.SauceLayer)
                .ThrottleFirst(TimeSpan.FromSeconds(1))
                .Subscribe(go =>
                {
                    ParticleSystem ps = null;
                    if (recordedParticleSystems.ContainsKey(go))
                    {
                        ps = recordedParticleSystems[go];
                    }

                    if (ps == null)
                    {
                        ps = go.GetComponent<ParticleSystem>();
                        if (ps != null)
                        {
                            if (recordedParticleSystems.ContainsKey(go))
                            {
                                recordedParticleSystems[go] = ps;
                            }
                            else
                            {
                                recordedParticleSystems.Add(go, ps);
                            }
                        }
                    }

                    // Fills collisionEvents with this emitter's hits on the plate; only the first
                    // intersection is used, converted from world space into the mesh's local space
                    // to match the vertices.
                    ps.GetCollisionEvents(plateTransform.gameObject, collisionEvents);
                    tintColor = ps.main.startColor.color;
                    if (collisionEvents != null && collisionEvents.Count > 0)
                    {
                        tintPosition.Value = plate.MeshFilter.transform.InverseTransformPoint(collisionEvents[0].intersection);
                    }
                }).AddTo(this.Disposer).AddTo(viewComponent.Disposer);

            this.EventSystem.OnEvent<StepStageChangedEvent>().Where(e => e.State.Step == Step.Step4 && toggle.IsOn).Subscribe(_ =>
            {
                 // The toggle goes off before any early return, so the plate is retired at Step4
                 // even when no simple plate can be placed.
                 toggle.IsOn = false;

                // Spawn simple
                if (plate.MeshRenderer == null || plate.MeshFilter == null) { return; };

                var movableComponent = plate.GetComponent<MovableComponent>();
                // A simple plate is only spawned when the plate's current move target sits
                // directly under a seat.
                if (movableComponent == null || movableComponent.MovableTarget.Value == null || movableComponent.MovableTarget.Value.TargetTransform.parent == null || movableComponent.MovableTarget.Value.TargetTransform.parent.GetComponent<SeatComponent>() == null) { return; }

                // Takes the first hidden simple plate, places it at the plate with no rotation and
                // copies the dyed vertex colors before showing it; if none is hidden, simplePlate
                // keeps the instance it last held.
                foreach (var clean in plate.SimplePlates)
                {
                    if (clean.gameObject.activeSelf) { continue; };

                    simplePlate = clean;
                    simplePlate.transform.SetPositionAndRotation(plate.transform.position, Quaternion.identity);
                    simplePlate.MeshFilter.mesh.colors = plate.MeshFilter.mesh.colors;
                    simplePlate.gameObject.SetActive(true);
                    break;
                }

                var d = simplePlate.GetComponent<DirtComponent>();
                if (d != null)
                {
                    // Marks the simple plate dirty when any vertex color differs from Color.clear.
                    d.IsDirty.Value = simplePlate.MeshFilter.mesh.colors.Any(c => c != Color.clear);
                }

                recordedParticleSystems.Clear();

            }).AddTo(this.Disposer).AddTo(toggle.Disposer);

            toggle.isOn.DistinctUntilChanged().Subscribe(b =>
            {
                plate.gameObject.SetActive(b);

                // Reset
                if (b)
                {
                    if (plate.MeshRenderer != null && plate.MeshFilter != null)
                    {
                        // Builds one opaque gray color per vertex, which the painter treats as
                        // unpainted.
                        var colors = new Color[plate.MeshFilter.mesh.vertices.Length];
                        for (int i = 0; i < colors.Length; i++)
                        {
                            colors[i] = Color.gray;
                        }

                        plate.MeshFilter.mesh.colors = colors;
                    }
                    
                    // Only the first food order is looked at; without one, or without a customer,
                    // the plate keeps its current move-to-table target.
                    var foodOrder = this.foodMenus.Entities.Select(e => e.GetComponent<FoodOrderComponent>()).FirstOrDefault();
                    if (foodOrder == null || foodOrder.Customer.Value == null)
                    {
                        return;
                    }

                    // The seat is matched by comparing its customer transform with the first view
                    // transform of the ordering customer.
                    var seat = this.seats.Entities.Select(e => e.GetComponent<SeatComponent>())
                        .Where(s => s.CustomerTransform == foodOrder.Customer.Value.GetComponent<AlphaECS.Unity.ViewComponent>().Transforms[0])
                        .FirstOrDefault();
                    if (seat == null)
                    {
                        return;
                    }

                    // Points the child target named MoveToTable, found even if inactive, at that
                    // seat's plate anchor.
                    var movableTarget = plate.transform.GetComponentsInChildren<MovableTargetComponent>(true).Where(m => m.name.Equals("MoveToTable")).FirstOrDefault();
                    movableTarget.TargetTransform = seat.PlateAnchor;

                }

            }).AddTo(this.Disposer).AddTo(plate.Disposer);
        })).AddTo(this.Disposer);
	}
}
