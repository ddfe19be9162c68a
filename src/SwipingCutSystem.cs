/*
 * Turns chef's-knife swipes over line entities into slice events. It waits for the first camera
 * entity, then pairs each line entity with a knife entity and subscribes to the drag events of its
 * touch areas. A drag start marks the line selected and records the position. Each drag step moves
 * the trail and raycasts into the food layer. On a hit it publishes SliceData with a plane through
 * the camera and the previous and current screen points, projected to the far clip plane.
 * LastPosition is one field shared by every line entity.
 */
using System;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Assertions;
using AlphaECS;
using Zenject;

public class SwipingCutSystem : SystemBehaviour
{
    public TrailRenderer TrailRenderer;
    [Inject]
    public CameraEntities CameraEntities { get; set; }

    private Camera Camera;
    private IGroup LineEntities;
    private IGroup KnifeEntities;
    private Vector2 LastPosition;
    /// <summary>
    /// Ray length in world units; food further than this from the camera is not cut.
    /// </summary>
    private const float MaxDistance = 5f;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        LineEntities = CreateGroup(typeof(InteractableComponent), typeof(LineComponent));
        KnifeEntities = CreateGroup(typeof(KnifeComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Only the first camera entity is taken, and Camera must be set before
        // OnDependenciesLoaded runs, because every drag handler projects through it.
        CameraEntities
            .OnAdd()
            .FirstOrDefault()
            .Subscribe(entity =>
            {
                Camera = entity.GetComponent<Camera>();
                OnDependenciesLoaded();
            }).AddTo(Disposer);
    }

    private void OnDependenciesLoaded()
    {
        // CombineLatest fires again whenever either group adds an entity, so each later add
        // pairs with the latest of the other; a line entity is wired only on its first pairing.
        var wiredLines = new System.Collections.Generic.HashSet<object>();
        Observable.CombineLatest(LineEntities.OnAdd(), KnifeEntities.OnAdd(), (lineEntity, knifeEntity) =>
        {
            if (!wiredLines.Add(lineEntity)) return false;
            var interactable = lineEntity.GetComponent<InteractableComponent>();
            // The knife type is read when each event arrives, so switching knives later turns the
            // swipe handlers on or off without rewiring them.
            var knifeComponent = knifeEntity.GetComponent<KnifeComponent>();
            // Placing trail points just beyond the near clip plane keeps them in front of the
            // camera.
            var distanceZ = Camera.nearClipPlane + 0.01f;
            for (int index = 0; index < interactable.TouchAreas.Length; index++)
            {
                // Empty touch-area slots are skipped rather than subscribed.
                if (interactable.TouchAreas[index] == null)
                    continue;
                interactable
                    .TouchAreas[index]
                    .OnBeginDragAsObservable()
                    .Where(_ => knifeComponent.Type.Value == KnifeType.ChefsKnife)
                    .Subscribe(e =>
                    {
                        interactable.IsSelected.Value = true;
                        // Recording the press point makes the first drag segment start where the
                        // finger went down.
                        LastPosition = e.position;
                        if (TrailRenderer != null)
                        {
                            TrailRenderer.transform.position = Camera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, distanceZ));
                            // Clearing removes the previous swipe's trail, so it does not streak
                            // from the old end point.
                            TrailRenderer.Clear();
                        }
                    }).AddTo(Disposer).AddTo(interactable.Disposer);

                interactable
                    .TouchAreas[index]
                    .OnDragAsObservable()
                    .Where(_ => knifeComponent.Type.Value == KnifeType.ChefsKnife)
                    .Subscribe(e =>
                    {
                        if (TrailRenderer != null)
                        {
                            TrailRenderer.transform.position = Camera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, distanceZ));
                        }
                        var cuttingRay = Camera.ScreenPointToRay(e.position);
                        if (Physics.Raycast(cuttingRay, MaxDistance, LayerMaskUtilities.FoodMask))
                        {
                            var vertex0 = Camera.transform.position;
                            // Both screen points go out to the far plane, so together with the
                            // camera position they span the plane the swipe sweeps through the
                            // view. A horizontal swipe gives a plane that is close to horizontal
                            // through the camera.
                            var vertex1 = Camera.ScreenToWorldPoint(new Vector3(LastPosition.x, LastPosition.y, Camera.farClipPlane));
                            var vertex2 = Camera.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, Camera.farClipPlane));
                            var plane = new Plane(vertex0, vertex1, vertex2);
                            EventSystem.Publish(new SliceData
                            {
                                Start = new Vector3(LastPosition.x, LastPosition.y, distanceZ),
                                Vertices = new[] { vertex0, vertex1, vertex2 },
                                End = new Vector3(e.position.x, e.position.y, distanceZ),
                                Camera = Camera,
                                Release = true,
                                Plane = plane,
                                KnifeType = KnifeType.ChefsKnife
                            });
                        }
                        // This update runs on every drag event, hit or not, so each slice covers
                        // only the latest segment.
                        LastPosition = e.position;
                    }).AddTo(Disposer).AddTo(interactable.Disposer);
                interactable.TouchAreas[index]
                    .OnEndDragAsObservable()
                    .Where(_ => knifeComponent.Type.Value == KnifeType.ChefsKnife)
                    .Subscribe(_ => interactable.IsSelected.Value = false)
                    .AddTo(Disposer).AddTo(interactable.Disposer);
            }

            // The return value is never read. The empty Subscribe only keeps CombineLatest running
            // so that the wiring happens.
            return true;
        }).Subscribe().AddTo(Disposer);
    }
}
