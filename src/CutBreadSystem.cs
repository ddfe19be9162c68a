/*
 * Decides when a bread-knife slice line cuts a loaf, and what happens then. Once the first camera
 * entity arrives, each new bread entity gets a BreadKnife SliceData subscription. The first event
 * fixes the loaf's camera-facing top and bottom edges in world space, and every event tests the
 * plane against those edges. The result is a LineEnterEvent, a cut that publishes BreadSlicedEvent
 * on release, or a LineExitEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;
public class CutBreadSystem : SystemBehaviour
{
    private AlphaECS.IGroup BreadEntities;
    private Camera MainCamera;
    [Inject]
    StreamSystem StreamSystem { get; set; }
    public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        BreadEntities = CreateGroup(typeof(ViewComponent), typeof(BreadComponent));
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // Takes only the first camera entity; bread handling waits for it because the front-edge
        // sort needs the camera position.
        StreamSystem.CameraReady.FirstOrDefault().Subscribe((AlphaECS.IEntity entity) =>
        {
            MainCamera = entity.GetComponent<Camera>();
            DependenciesLoaded();
        })
                    .AddTo(Disposer);
    }
    private void DependenciesLoaded()
    {
        BreadEntities.OnAdd().Subscribe((AlphaECS.IEntity entity) =>
        {
            var viewComponent = entity.GetComponent<ViewComponent>();
            var bread = entity.GetComponent<BreadComponent>();
            var meshFilter = bread.GetComponentInChildren<MeshFilter>();
            // Loaves without a child mesh get no slice handling.
            if (meshFilter == null)
                return;
            var meshBound = meshFilter.mesh.bounds;
            var topVertices = new Vector3[4];
            var bottomVertices = new Vector3[4];
            var topFront = new List<Vector3>();
            var bottomFront = new List<Vector3>();
            // State for each loaf, captured by the closure. The edges are built on the first
            // matching event, so transform and camera positions are read once and later movement
            // is ignored.
            var first = true;
            // The subscription ends when either the system's disposer or the loaf's view disposer
            // is disposed.
            EventSystem.OnEvent<SliceData>().Where(e => e.KnifeType == KnifeType.BreadKnife).Subscribe(e =>
            {
                if (first)
                {
                    // Bounds-box corners: indices 0 to 3 cover the x/z sign combinations at
                    // +extents.y (top) and, below, at -extents.y (bottom).
                    topVertices[0] = meshBound.center + new Vector3(meshBound.extents.x, meshBound.extents.y, meshBound.extents.z);
                    topVertices[1] = meshBound.center + new Vector3(-meshBound.extents.x, meshBound.extents.y, meshBound.extents.z);
                    topVertices[2] = meshBound.center + new Vector3(meshBound.extents.x, meshBound.extents.y, -meshBound.extents.z);
                    topVertices[3] = meshBound.center + new Vector3(-meshBound.extents.x, meshBound.extents.y, -meshBound.extents.z);

                    bottomVertices[0] = meshBound.center + new Vector3(meshBound.extents.x, -meshBound.extents.y, meshBound.extents.z);
                    bottomVertices[1] = meshBound.center + new Vector3(-meshBound.extents.x, -meshBound.extents.y, meshBound.extents.z);
                    bottomVertices[2] = meshBound.center + new Vector3(meshBound.extents.x, -meshBound.extents.y, -meshBound.extents.z);
                    bottomVertices[3] = meshBound.center + new Vector3(-meshBound.extents.x, -meshBound.extents.y, -meshBound.extents.z);

                    // The two world corners nearest the camera form each face's front edge.
                    topFront = topVertices.Select(v => meshFilter.transform.TransformPoint(v)).OrderBy(v => Vector3.Distance(v, MainCamera.transform.position)).ToList().GetRange(0, 2);
                    bottomFront = bottomVertices.Select(v => meshFilter.transform.TransformPoint(v)).OrderBy(v => Vector3.Distance(v, MainCamera.transform.position)).ToList().GetRange(0, 2);
                    first = false;
                }

                // True only when both front top corners lie on one side of the plane and both
                // bottom corners on the other.
                if (topFront.All(v => e.Plane.GetSide(v)) && bottomFront.All(v => !e.Plane.GetSide(v)) || topFront.All(v => !e.Plane.GetSide(v)) && bottomFront.All(v => e.Plane.GetSide(v)))
                {
                    if (bread.FullBread.activeSelf)
                    {
                        var cutable = false;
                        var topBound = topFront.Select(v => e.Plane.GetDistanceToPoint(v)).Average();
                        var bottomBound = bottomFront.Select(v => e.Plane.GetDistanceToPoint(v)).Average();
                        var maxTopBound = topFront.Max(v => e.Plane.GetDistanceToPoint(v));
                        var minTopBound = topFront.Min(v => e.Plane.GetDistanceToPoint(v));
                        // A cut is accepted when the average signed distances nearly cancel, so
                        // the plane sits near mid-height. For example, top 0.03 and bottom -0.02
                        // sum to 0.01, which is under an extents.y of 0.05. The two top distances
                        // must also differ by less than their average, so the plane runs along the
                        // edge.
                        if (Mathf.Abs(topBound + bottomBound) < meshBound.extents.y && Mathf.Abs(maxTopBound - minTopBound) < Mathf.Abs(topBound))
                        {
                            cutable = true;
                        }

                        // A release with a bad cut falls through to LineEnterEvent with CanSlice
                        // false.
                        if (e.Release)
                        {
                            if (cutable)
                            {
                                bread.FullBread.SetActive(false);
                                bread.UpperHalfBread.SetActive(true);
                                bread.LowerHalfBread.SetActive(true);
                                if (bread.CutBreadParticlePrefab != null)
                                {
                                    var particleSystem = GameObject.Instantiate(bread.CutBreadParticlePrefab, bread.UpperHalfBread.transform);
                                    // Places the effect at the whole loaf's position, raised by
                                    // the instance's local y.
                                    particleSystem.transform.position = bread.FullBread.transform.position + new Vector3(0, particleSystem.transform.localPosition.y, 0);
                                }
                                var position = bread.UpperHalfBread.transform.position;
                                // A small hop in place: height 0.005, one jump, 0.05 seconds.
                                bread.UpperHalfBread.transform.DOJump(position, 5* 1e-3f, 1, 5*1e-2f);
                                EventSystem.Publish(new BreadSlicedEvent());
                                return;
                            }
                        }
                        EventSystem.Publish(new LineEnterEvent() { Target = bread.gameObject, CanSlice = cutable });
                        return;
                    }
                }

                // Reached when the plane misses the edges or the loaf is already cut.
                EventSystem.Publish(new LineExitEvent() { Target = bread.gameObject });
            }).AddTo(Disposer).AddTo(viewComponent.Disposer);
        }).AddTo(Disposer);
    }
}
