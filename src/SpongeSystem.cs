/*
 * Lets the player drag a sponge across the tablecloth with the pointer to wipe off dirt spots.
 * Setup waits for the first camera from StreamSystem.CameraReady, then hooks pointer-down and drag
 * on each sponge's first view transform. Pointer-down records the grab offset and a horizontal
 * drag plane, and refreshes the tablecloth's DirtySpotsPool from the dirt spot group. Each drag
 * moves the sponge along that plane, hides any dirt spot under it, and marks the tablecloth clean
 * once few enough spots remain. Both handlers ignore input while the sponge is not active.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class SpongeSystem : SystemBehaviour
{
    private IGroup tableClothGroup;
    private IGroup dirtSpotGroup;
    private IGroup spongeGroup;
    [Inject] private StreamSystem StreamSystem { get; set; }
    private Camera MainCamera;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        tableClothGroup = CreateGroup(typeof(TableclothComponent));
        spongeGroup = CreateGroup(typeof(SpongeComponent), typeof(ViewComponent));
        dirtSpotGroup = CreateGroup(typeof(DirtSpotComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        StreamSystem.CameraReady.FirstOrDefault().Subscribe(entity =>
        {
            MainCamera = entity.GetComponent<Camera>();
            // Sponges are wired only after the camera is known, because the drag handlers convert
            // between screen and world space with it.
            DependenciesLoaded();
        }).AddTo(Disposer);
    }

    private void DependenciesLoaded()
    {
        spongeGroup.OnAdd().Subscribe(entity =>
        {
            var sponge = entity.GetComponent<SpongeComponent>();
            var view = entity.GetComponent<ViewComponent>();
            var spongeTransform = view.Transforms[0];

            // A sponge whose first view transform is null gets no handlers.
            if (spongeTransform == null)
            {
                return;
            }

            // These locals are shared by this sponge's pointer-down and drag handlers; drag uses
            // the values set at the last pointer-down.
            var plane = new Plane();
            var offset = Vector2.zero;
            TableclothComponent tablecloth = null;

            spongeTransform.OnPointerDownAsObservable().Subscribe(e =>
            {
                if (!sponge.IsActive) return;
                var screenPoint = MainCamera.WorldToScreenPoint(spongeTransform.position);
                // Screen-space gap between the sponge and the pointer, added back during drag so
                // the sponge keeps its grab point instead of jumping under the pointer.
                offset = new Vector2(screenPoint.x, screenPoint.y) - e.position;

                // Horizontal plane at the sponge's current height, which drag rays are intersected
                // with.
                plane = new Plane(Vector3.up, spongeTransform.position);
                tablecloth = tableClothGroup.Entities.Select(en => en.GetComponent<TableclothComponent>()).FirstOrDefault();
                // The pool is rebuilt on each press, so spots spawned since the last press are
                // included.
                tablecloth.DirtySpotsPool = dirtSpotGroup.Entities.Select(i => i.GetComponent<ViewComponent>().Transforms[0].gameObject).ToList();
            }).AddTo(Disposer).AddTo(view.Disposer);

            spongeTransform.OnDragAsObservable().Subscribe(e =>
            {
                if (!sponge.IsActive) return;
                var curScreenPoint = e.position + offset;
                var ray = MainCamera.ScreenPointToRay(new Vector3(curScreenPoint.x, curScreenPoint.y, MainCamera.nearClipPlane));
                var enter = 0.0f;
                var curPosition = spongeTransform.position;
                // If the ray misses the plane, for example when running parallel to it, the
                // sponge's current position is used as the starting point.
                if (plane.Raycast(ray, out enter))
                {
                    curPosition = ray.origin + enter * ray.direction;
                }

                RaycastHit hit;
                // Casts down from 1 unit above the new point, up to 10 units, against the sponge
                // mask. Whatever is hit sets the sponge's height.
                if (Physics.Raycast(curPosition + new Vector3(0, 1, 0), Vector3.down, out hit, 10.0f, LayerMaskUtilities.SpongeMask))
                {
                    curPosition.y = hit.transform.position.y;
                    // A hit on the sprite layer is a dirt spot, which is wiped by deactivating it.
                    if (hit.transform.gameObject.layer == LayerUtilities.SpriteLayer)
                    {
                        hit.transform.gameObject.SetActive(false);
                        var activeCount = 0;
                        foreach (var dirtySpot in tablecloth.DirtySpotsPool)
                        {
                            if (dirtySpot.activeSelf)
                            {
                                activeCount ++;
                            }
                        }
                        // Fraction of pool spots still visible. At 12.5% or less, the rest are
                        // cleared at once; with 16 spots, the cloth turns clean when 2 remain (2 /
                        // 16 = 0.125).
                        var progress = (float)activeCount / tablecloth.DirtySpotsPool.Count;
                        if (progress <= 0.125f)
                        {
                            foreach (var dirtySpot in tablecloth.DirtySpotsPool)
                            {
                                dirtySpot.SetActive(false);
                            }
                            // Setting IsDirty to false is what TableclothSystem reacts to with its
                            // clean-up effect.
                            tablecloth.GetComponent<DirtComponent>().IsDirty.Value = false;
                        }
                    }
                }
                else
                {
                    // Nothing was found under the sponge, so it is lifted 0.3 above the point and
                    // its particles are stopped.
                    curPosition.y = curPosition.y + 0.3f;
                    foreach (var particle in sponge.SpongeParticles)
                    {
                        if (particle.isPlaying)
                            particle.Stop();
                    }
                }

                // Each axis is clamped to the ConstrainArea's half-extents around its transform
                // position, which keeps the sponge over the cloth.
                var area = tablecloth.ConstrainArea;
                var clampX = Mathf.Clamp(curPosition.x, area.transform.position.x - area.bounds.extents.x, area.transform.position.x + area.bounds.extents.x);
                var clampY = Mathf.Clamp(curPosition.y, area.transform.position.y - area.bounds.extents.y, area.transform.position.y + area.bounds.extents.y);
                var clampZ = Mathf.Clamp(curPosition.z, area.transform.position.z - area.bounds.extents.z, area.transform.position.z + area.bounds.extents.z);
                curPosition = new Vector3(clampX, clampY, clampZ);
                spongeTransform.position = curPosition;
            }).AddTo(Disposer).AddTo(view.Disposer);
        }).AddTo(Disposer);
    }
}
