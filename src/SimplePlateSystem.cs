/*
 * Lets the player drag simple plates into a bucket once the main camera is ready. A plate drags
 * along a horizontal plane only while the first bucket is active. On release, a downward raycast
 * picks a bucket or falls back to where the press started, and a tween carries the plate there.
 * Clearing a plate's dirty flag repaints its mesh gray.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;

public class SimplePlateSystem : AlphaECS.Unity.SystemBehaviour
{
    [Zenject.Inject]
	StreamSystem StreamSystem { get; set; }

    private Camera MainCamera;
    private AlphaECS.IGroup characters;
    private AlphaECS.IGroup simplePlates;
    private AlphaECS.IGroup buckets;

    public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        this.characters = base.CreateGroup(typeof(CharacterComponent));
        this.simplePlates = base.CreateGroup(typeof(SimplePlateComponent), typeof(DirtComponent));
        this.buckets = base.CreateGroup(typeof(BucketComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // Wait for scene load
        this.StreamSystem.CameraReady.FirstOrDefault().Subscribe(entity =>
        {
            this.MainCamera = entity.GetComponent<Camera>();
            this.DependenciesLoaded();
        }).AddTo(this.Disposer);
    }

    private void DependenciesLoaded()
    {
        this.characters.OnAdd().Subscribe((Action<AlphaECS.IEntity>) (entity =>
        {
            var character = entity.GetComponent<CharacterComponent>();
            var viewComponent = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
        })).AddTo(this.Disposer);

        this.simplePlates.OnAdd().Subscribe((Action<AlphaECS.IEntity>) (entity =>
        {
            var simplePlate = entity.GetComponent<SimplePlateComponent>();
            var dirty = entity.GetComponent<DirtComponent>();
            var viewComponent = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
            var plateTransform = viewComponent.Transforms[0];

            // Only a change to false repaints, resetting the plate to opaque gray with one color
            // per vertex.
            dirty.IsDirty
                .DistinctUntilChanged()
                .Where(b => !b && simplePlate.MeshFilter != null)
                .Subscribe(b => {
                    var colors = new Color[simplePlate.MeshFilter.mesh.vertices.Length];
                    for (int i = 0; i < colors.Length; i++)
                    {
                        colors[i] = Color.gray;
                    }

                    simplePlate.MeshFilter.mesh.colors = colors;
                })
                .AddTo(this.Disposer)
                .AddTo(viewComponent.Disposer);

            // Drag state shared by this plate's pointer handlers: plane and offset are fixed at
            // press, origin is where a drop falls back to, and touchable blocks a new press until
            // the drop tween ends.
            var plane = default(Plane);
            var offset = Vector2.zero;
            var origin = plateTransform.position;
            var touchable = true;
            var draggable = true;
            plateTransform.OnPointerDownAsObservable().Where(a => touchable).Subscribe(e => {
                var screenPoint = MainCamera.WorldToScreenPoint(plateTransform.position);
                // Offset from the pointer to the plate's screen position; a plate at (400,300)
                // pressed at (410,290) gives (-10,10), so later pointer positions plus this offset
                // track the plate's center instead of jumping to the cursor.
                offset = new Vector2(screenPoint.x, screenPoint.y) - e.position;
                origin = plateTransform.position;
                plane = new Plane(Vector3.up, plateTransform.position);
                touchable = false;

                // Dragging is allowed only while the first bucket exists and is active; the press
                // records its state either way.
                var bucket = this.buckets.Entities.Select(en => en.GetComponent<BucketComponent>()).FirstOrDefault();
                if (bucket != null && bucket.IsActive.Value)
                {
                    draggable = true;
                }
                else
                {
                    draggable = false;
                }
            }).AddTo(this.Disposer)
                .AddTo(viewComponent.Disposer);

            // Drag
            plateTransform.OnDragAsObservable().Where(a => draggable).Subscribe(e =>{
                var cursorPosition = e.position + offset;
                var targetRay = this.MainCamera.ScreenPointToRay(new Vector3(cursorPosition.x, cursorPosition.y, this.MainCamera.nearClipPlane));

                float distance = 0;
                if (plane.Raycast(targetRay, out distance))
                {
                    // Places the plate where the ray meets the plane taken at press height, lifted
                    // 0.3 units; since the plane stays fixed, the lift does not add up across drag
                    // events.
                    plateTransform.position =  targetRay.origin + (distance * targetRay.direction) + new Vector3(0, 0.3f, 0);
                }

            }).AddTo(this.Disposer)
            .AddTo(viewComponent.Disposer);

            // If whats below is a bucket, plate gets dropped there
            plateTransform.OnPointerUpAsObservable().Subscribe(e => {
                // Release is not filtered by draggable, so a plate pressed while dragging is off
                // still tweens back to its origin.
                var target = origin;
                
                var ray = new Ray(plateTransform.position, Vector3.down);
                BucketComponent bucket = null;
                RaycastHit hit;
                // Casts 10 units down from the plate on the kitchenware mask; a hit without a
                // bucket component leaves the plate bound for its origin.
                if (Physics.Raycast(ray, out hit, 10f, LayerMaskUtilities.KitchenwareMask))
                {
                    bucket = hit.transform.GetComponent<BucketComponent>();
                }

                if (bucket != null) {
                    target = bucket.InputAnchor.position;
                }

                // Move to "stack" location
                var time = Vector3.Distance(target, plateTransform.position) / 2f;
                plateTransform.DOMove(target, time, false).OnComplete(() => {
                    // Only after arrival is the plate pressable again and added to the bucket's
                    // plates.
                    touchable = true;

                    if (bucket != null) {
                        bucket.Plates.Add(plateTransform);
                    }
                });
            })
            .AddTo(this.Disposer)
            .AddTo(viewComponent.Disposer);  

        })).AddTo(this.Disposer);
    }
}
