/*
 * Deforms sauce surfaces where poured particles land. Fluid sauce entities pour particle systems
 * taken from Pool, which keeps them per prefab and fills them in advance when a recipe starts.
 * Each particle collision raycasts down to a deformable surface and writes the sauce colour and
 * hit point to it. The surface turns that hit into a DeformSauce entry in a list shared by all
 * surfaces, and Update widens each entry every frame, raising vertices and blending colours until
 * its radius passes BumpRange, then records the fill percentage and sets the surface Idle. Origin,
 * Previous and Completed states reset, restore or fill the mesh, and a per-surface option property
 * pushes every mesh change to Unity.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;
using UniRx;
using DG.Tweening;

public class DeformableSauceSystem : SystemBehaviour
{
    /// <summary>
    /// On Low performance, Update only processes entries whose position minus index falls from min
    /// to max, so at most six entries spread per frame.
    /// </summary>
    private const int min = 0;
    private const int max = 5;
    /// <summary>
    /// Multiplies each prefab's WarmUpCount: 1 by default, 0.75 on Medium, 0.5 on Low.
    /// </summary>
    private float WarmUpScale = 1f;
    /// <summary>
    /// First entry of the Low-performance window, set to Count - 1 - max on each new hit. Example:
    /// after the eighth entry it is 8 - 1 - 5 = 2, so entries 2 to 7 are processed.
    /// </summary>
    private int index = 0;

    /// <summary>
    /// Chooses how far the option subscriber pushes a surface change. None is filtered out,
    /// OnlyUpdateMesh copies vertices and colours to the Unity mesh, and UpdateAll also refits the
    /// surface colliders.
    /// </summary>
    public enum DeformableSauceOption
    {
        None,
        OnlyUpdateMesh,
        UpdateAll
    }

    [Inject]
    private StreamSystem StreamSystem { get; set; }

    [Inject]
    private QualitySettingsSystem QualitySettingsSystem { get; set; }

    IGroup FluidSauceEntities;
    IGroup DeformableSauceEntities;

    /// <summary>
    /// Idle particle objects, keyed by the prefab they were instantiated from. Pouring removes a
    /// particle from its list while it plays, and it is added back after its collision delay or
    /// once it stops.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// Holds the subscription that fills the pool for the current recipe. Clearing it on a recipe
    /// start, a restart or the cleaning camera ends that subscription, so prefabs are only warmed
    /// for one recipe at a time.
    /// </summary>
    CompositeDisposable SauceDisposer = new CompositeDisposable();

    /// <summary>
    /// One tween shared by all surfaces. It fills a Completed surface and is ended early when any
    /// surface enters Origin or Previous.
    /// </summary>
    public Tweener CompletedTweener = null;

    /// <summary>
    /// Has no list of its own: TryGetValue points it at the pool's list, so removals through it
    /// change the pool directly.
    /// </summary>
    List<GameObject> SelectedSauceParticles = new List<GameObject>();
    List<GameObject> RemoveSauceParticles = new List<GameObject>();
    /// <summary>
    /// Pending spreads for every surface, in arrival order. Entries leave it when their radius
    /// passes BumpRange or when their surface changes state.
    /// </summary>
    List<DeformSauce> DeformSauceList = new List<DeformSauce>();

    List<DeformSauce> CompletedDeformSauceList = new List<DeformSauce>();
    /// <summary>
    /// Caches the surface component found on each collider. A collider without one is stored as
    /// null and looked up again on the next hit.
    /// </summary>
    Dictionary<Collider, DeformableSauceComponent> SauceTable = new Dictionary<Collider, DeformableSauceComponent>();

    /// <summary>
    /// Shared by every collision handler, so its contents are only valid right after each Raycast
    /// call.
    /// </summary>
    RaycastHit hit = new RaycastHit();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Entities that pour sauce. They need both the sauce data and the pour state.
        FluidSauceEntities = CreateGroup(typeof(FluidSauceComponent), typeof(PourComponent));
        // Surfaces that receive sauce. The MeshFilter supplies the mesh that is deformed.
        DeformableSauceEntities = CreateGroup(typeof(DeformableSauceComponent), typeof(MeshFilter));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        QualitySettingsSystem.Performance.DistinctUntilChanged().Subscribe(performance =>
        {
            // Reset first so that any level other than Medium or Low restores full warm-up.
            WarmUpScale = 1f;

            if(performance == DevicePerformance.Medium)
                WarmUpScale = 0.75f;

            if(performance == DevicePerformance.Low)
                WarmUpScale = 0.5f;
            
        }).AddTo(Disposer);

        // Two triggers share one cleanup: the cleaning camera reaching Idle emits false, and a
        // recipe restart emits true. Both drop the collider cache, the recipe's pool subscription
        // and all pooled particles.
        StreamSystem.CameraStream.Where(cc => cc.CameraTarget.Value.Type == CameraTargetTag.Cleaning && cc.State.Value == CameraState.Idle).Select(_ => false)
        .Merge(StreamSystem.RecipeRestartedAndFaded.Where(e => e != null).Select(_ => true)).Subscribe(immediately => {

            SauceTable.Clear();

            SauceDisposer.Clear();

            if(!immediately)
            {
                // Passes every pool list to DestroyUtilities with no delay.
                StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList(), 0f));
            }
            else
            {
                // On a restart the particles are destroyed at once, one object at a time.
                foreach (var particles in Pool.Values.ToList())
                {
                    foreach (var particle in particles)
                    {
                        UnityEngine.Object.Destroy(particle);
                    }
                }
            }

            // Emptying the pool means the next recipe start instantiates new particles for each
            // prefab.
            Pool.Clear();

        }).AddTo(Disposer);

        // When a recipe starts, pool filling is set up again for sauces that belong to it.
        StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(e =>
        {
            var recipeTag = e.GetComponent<RecipeTagComponent>();

            SauceTable.Clear();

            SauceDisposer.Clear();

            // Accepts sauces with no recipe tag, or with a tag naming the recipe that just
            // started.
            FluidSauceEntities.OnAdd().Where(entity =>
                                                !entity.HasComponent<RecipeTagComponent>() ||
                                                (entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName)
            ).Subscribe(entity =>
            {
                var fs = entity.GetComponent<FluidSauceComponent>();

                // A sauce with no particle prefab cannot pour, so it gets no pool.
                if (fs.SauceParticlePrefab == null) return;

                var pourComponent = entity.GetComponent<PourComponent>();

                // A prefab is only warmed once per pool lifetime; later sauces that use the same
                // prefab share its particles.
                if(!Pool.ContainsKey(fs.SauceParticlePrefab))
                {
                    var list = !Pool.ContainsKey(fs.SauceParticlePrefab) ? new List<GameObject>() : Pool[fs.SauceParticlePrefab];

                    // The count is truncated. Example: WarmUpCount 10 gives 10 on High, 7 on
                    // Medium (7.5) and 5 on Low.
                    for (int i = 0; i < (int)(WarmUpScale * fs.WarmUpCount); i++)
                    {
                        // Each warm-up particle is a child of this system's transform and is
                        // stopped and cleared so it stays idle until poured.
                        var particleContainer = PrefabFactory.Instantiate(fs.SauceParticlePrefab, transform, true);

                        var particle = particleContainer.GetComponent<ParticleSystem>();

                        var mainModule = particle.main;

                        mainModule.playOnAwake = false;

                        particle.Clear(true);

                        particle.Stop();

                        list.Add(particleContainer);

                        // Caps particles by device level: 80 on Low, 120 on Medium, 180 otherwise.
                        // Unity's null check ends the subscription once the particle is destroyed,
                        // on its next emission.
                        this.QualitySettingsSystem.Performance.DistinctUntilChanged().TakeWhile(_ => particle != null).Subscribe(performance => {

                            if(performance == DevicePerformance.Low)
                            {
                                mainModule.maxParticles = 80;
                            }
                            else if(performance == DevicePerformance.Medium)
                            {
                                mainModule.maxParticles = 120;
                            }
                            else
                            {
                                mainModule.maxParticles = 180;
                            }

                        }).AddTo(Disposer);

                        // Only a playing particle reacts to collisions, so idle pooled particles
                        // never deform anything.
                        particle.OnParticleCollisionAsObservable().TakeWhile(_ => particle != null).Where(_ => particle.isPlaying).Subscribe(unused =>
                        {
                            // Finds the surface straight below the particle, within the pour's
                            // MaxDistance and only on the sauce layer mask.
                            if (Physics.Raycast(particle.transform.position, Vector3.down, out hit, pourComponent.MaxDistance, LayerMaskUtilities.SauceMask))
                            {
                                DeformableSauceComponent deformableSauce = null;

                                // The cache avoids a GetComponent call on later hits against the
                                // same collider.
                                if (SauceTable.ContainsKey(hit.collider))
                                {
                                    deformableSauce = SauceTable[hit.collider];
                                }

                                if (deformableSauce == null)
                                {
                                    deformableSauce = hit.collider.GetComponent<DeformableSauceComponent>();

                                    if (SauceTable.ContainsKey(hit.collider))
                                    {
                                        SauceTable[hit.collider] = deformableSauce;
                                    }
                                    else
                                    {
                                        SauceTable.Add(hit.collider, deformableSauce);
                                    }
                                }

                                // How long the particle stays out before it is recycled: the
                                // surface's Duration, or the particle's own duration if no surface
                                // component was found.
                                float delay = deformableSauce == null ? particle.main.duration : deformableSauce.Duration;

                                if (deformableSauce != null)
                                {
                                    // Writing HitPosition starts a spread through the surface's
                                    // HitPosition subscription, and the colour is set first so
                                    // that spread uses it.
                                    deformableSauce.Color.Value = fs.SauceColor;

                                    deformableSauce.HitPosition.Value = hit.point;
                                }

                                // After the delay the particle is stopped and returned to its
                                // prefab's list. The Contains check prevents a second entry if the
                                // stop-watch in the pour handler returned it first.
                                Observable.Timer(TimeSpan.FromSeconds(delay)).TakeWhile(_ => particle != null).Subscribe(_ =>
                                {
                                    particle.Clear(true);

                                    particle.Stop();

                                    if (!Pool.ContainsKey(fs.SauceParticlePrefab))
                                    {
                                        Pool.Add(fs.SauceParticlePrefab, new List<GameObject>());
                                    }

                                    if (!Pool[fs.SauceParticlePrefab].Contains(particle.gameObject))
                                    {
                                        Pool[fs.SauceParticlePrefab].Add(particle.gameObject);
                                    }

                                }).AddTo(Disposer);
                            }
                        }).AddTo(Disposer);
                    }

                    // The new list is only registered after the loop, so warm-up runs once per
                    // prefab.
                    Pool.Add(fs.SauceParticlePrefab, list);
                }

            }).AddTo(Disposer).AddTo(SauceDisposer);

        }).AddTo(Disposer);

        // Drives pouring for every fluid sauce entity, whatever recipe it belongs to.
        FluidSauceEntities.OnAdd().Subscribe(entity =>
        {
            var sauceComponent = entity.GetComponent<FluidSauceComponent>();

            var pourComponent = entity.GetComponent<PourComponent>();

            // A pour begins each time the state changes to Start while a target is set.
            pourComponent.State.DistinctUntilChanged().Where(state => state == PourState.Start && pourComponent.Target.Value != null).Subscribe(useless =>
            {
                // Emits at once through StartWith, then every Interval seconds, until the target
                // is cleared or the state returns to None.
                Observable.Interval(TimeSpan.FromSeconds(pourComponent.Interval)).TakeWhile(_ => 
                    pourComponent.Target.Value != null && 
                    pourComponent.State.Value != PourState.None
                ).StartWith(0L).Subscribe(unuseful =>
                {
                    ParticleSystem particle = null;

                    // Takes the first entry that is still alive and has a ParticleSystem. Every
                    // entry checked before it (destroyed objects and objects without the
                    // component) is collected and removed from the pool.
                    if (Pool.TryGetValue(sauceComponent.SauceParticlePrefab, out SelectedSauceParticles))
                    {
                        foreach (var gameObject in SelectedSauceParticles)
                        {
                            if(gameObject != null)
                            {
                                particle = gameObject.GetComponent<ParticleSystem>();

                                if(particle != null) break;
                            }

                            RemoveSauceParticles.Add(gameObject);
                        }

                        foreach (var gameObject in RemoveSauceParticles)
                        {
                            SelectedSauceParticles.Remove(gameObject);
                        }

                        RemoveSauceParticles.Clear();

                        // An empty or exhausted pool means nothing is poured on this tick.
                        if (particle != null)
                        {
                            // The pour point comes from the target's child PourItemComponent.
                            var pourItem = pourComponent.Target.Value.GetComponentInChildren<PourItemComponent>();

                            var collision = particle.collision;                

                            // Moves the particle to the pour point every frame while it plays. The
                            // subscription also belongs to the pour item's Disposer, so it ends
                            // with that item.
                            Observable.EveryUpdate().TakeWhile(_ => particle != null && particle.isPlaying).Subscribe(_ => {
                                particle.transform.position = pourItem.PourPoint.position;
                            }).AddTo(Disposer).AddTo(pourItem.Disposer);
                            
                            // Collision messages must be on for OnParticleCollisionAsObservable to
                            // fire and deform the surface.
                            collision.sendCollisionMessages = true;

                            particle.Clear();

                            // The particle is taken out of the pool while it plays. The collision
                            // timer adds it back afterwards, or it returns once it stops playing.
                            SelectedSauceParticles.Remove(particle.gameObject);

                            // Writes back the same list object, so the pool entry is unchanged
                            // apart from the removal.
                            Pool[sauceComponent.SauceParticlePrefab] = SelectedSauceParticles;

                            particle.Play();

                            // Waits until the particle stops playing, then returns it to the pool
                            // if the collision timer has not already done so and the pool still
                            // exists.
                            Observable.EveryUpdate().SkipWhile(_ => particle != null && particle.isPlaying).First().Where(_ => particle != null && Pool.ContainsKey(sauceComponent.SauceParticlePrefab) && !Pool[sauceComponent.SauceParticlePrefab].Contains(particle.gameObject)).Subscribe(_ =>
                            {
                                Pool[sauceComponent.SauceParticlePrefab].Add(particle.gameObject);
                            }).AddTo(Disposer);
                        }
                    }

                }).AddTo(Disposer).AddTo(pourComponent.Disposer);

            }).AddTo(Disposer).AddTo(pourComponent.Disposer);

        }).AddTo(Disposer);

        // Sets up each surface: its height map, its mesh copies and its subscriptions for state,
        // hits and mesh pushes.
        DeformableSauceEntities.OnAdd().Subscribe(entity =>
        {
            DeformableSauceComponent deformableSauce = entity.GetComponent<DeformableSauceComponent>();

            // MeshFilter.mesh gives this filter its own mesh instance, so edits do not change the
            // shared mesh asset.
            Mesh mesh = entity.GetComponent<MeshFilter>().mesh;

            // Height of sauce added above the origin mesh, one value per vertex. Spread entries
            // share this array and write into it.
            float[] heighMap = new float[mesh.vertexCount];

            float[] previewHeighMap = new float[mesh.vertexCount];

            // Its default None is filtered out, so nothing is pushed until a state change or a
            // spread sets it.
            var option = new ReactiveProperty<DeformableSauceOption>();

            // Reciprocal used to scale distance. Example: BumpRange 2 gives 0.5, so a vertex 0.5
            // from the hit gets coefficient 1 - 0.25 = 0.75.
            float bumpRange = 1f / deformableSauce.BumpRange;

            deformableSauce.PreviewPercentage = deformableSauce.CurrentPercentage.Value;

            deformableSauce.CurrentMesh = new SimpleMesh(mesh);

            // A mesh without one colour per vertex is filled with the sauce colour so the blending
            // code can index every vertex.
            if (mesh.colors == null || mesh.colors.Length != mesh.vertexCount)
            {
                deformableSauce.CurrentMesh.colors = new Color[mesh.vertexCount];

                for (int i = 0; i < deformableSauce.CurrentMesh.colors.Length; i++)
                {
                    deformableSauce.CurrentMesh.colors[i] = deformableSauce.Color.Value;
                }

                mesh.colors = deformableSauce.CurrentMesh.colors;
            }

            // Origin and Preview are only built from the mesh when missing or empty, so copies set
            // earlier are kept.
            if (deformableSauce.OriginMesh == null || deformableSauce.OriginMesh.vertices.Length == 0)
            {
                deformableSauce.OriginMesh = new SimpleMesh(mesh);
            }

            if (deformableSauce.PreviewMesh == null || deformableSauce.PreviewMesh.vertices.Length == 0)
            {
                deformableSauce.PreviewMesh = new SimpleMesh(mesh);
            }

            // Kill(true) runs the fill tween to its end, so its OnComplete fills that surface
            // before the shared field is cleared.
            deformableSauce.State.DistinctUntilChanged().Where(state => CompletedTweener != null && (state == SauceState.Origin || state == SauceState.Previous)).Subscribe(_ => {
                CompletedTweener.Kill(true);
                CompletedTweener = null;
            }).AddTo(Disposer).AddTo(deformableSauce.Disposer);

            option.Where(op => op != DeformableSauceOption.None).Subscribe(op =>
            {
                // Copies the working mesh to the Unity mesh on every push.
                mesh.vertices = deformableSauce.CurrentMesh.vertices;

                mesh.colors = deformableSauce.CurrentMesh.colors;

                // This assigns a reference, not a copy. previewHeighMap and heighMap then point to
                // the same array, so Previous rebuilds the heights from the restored mesh.
                previewHeighMap = heighMap;

                if (op == DeformableSauceOption.UpdateAll)
                {
                    if (entity.HasComponent<BoxCollider>())
                    {
                        var boxCollider = entity.GetComponent<BoxCollider>();

                        // Bounds are recalculated so the box collider fits the raised sauce.
                        mesh.RecalculateBounds();
                        boxCollider.center = mesh.bounds.center;
                        boxCollider.size = mesh.bounds.size;
                    }

                    if (entity.HasComponent<MeshCollider>())
                    {
                        entity.GetComponent<MeshCollider>().sharedMesh = mesh;
                    }
                }


                // Every push, partial or full, is announced with the surface it came from.
                EventSystem.Publish(new DeformableSauceUpdateEvent { DeformableSauce = deformableSauce });

            }).AddTo(Disposer).AddTo(deformableSauce.Disposer);

            // Transitioning and Idle are ignored here; the hit handler and Update set those
            // states.
            deformableSauce.State.Where(state => state == SauceState.Origin || state == SauceState.Previous || state == SauceState.Completed).Subscribe(state =>
            {
                // Any state change drops the pending spread entries of this surface. Entries for
                // other surfaces in the shared list are kept.
                DeformSauceList.RemoveAll(d => d.DeformableSauceComponent == deformableSauce);

                if (state == SauceState.Previous)
                {
                    // Previous restores the working mesh from the preview snapshot, resizing first
                    // because the arrays can differ in length.
                    Array.Resize(ref deformableSauce.CurrentMesh.vertices, deformableSauce.PreviewMesh.vertices.Length);

                    for (int i = 0; i < deformableSauce.PreviewMesh.vertices.Length; i++)
                    {
                        deformableSauce.CurrentMesh.vertices[i] = deformableSauce.PreviewMesh.vertices[i];
                    }

                    Array.Resize(ref deformableSauce.CurrentMesh.colors, deformableSauce.PreviewMesh.colors.Length);

                    for (int i = 0; i < deformableSauce.PreviewMesh.colors.Length; i++)
                    {
                        deformableSauce.CurrentMesh.colors[i] = deformableSauce.PreviewMesh.colors[i];
                    }

                    heighMap = previewHeighMap;

                    // Rebuilds heights from the restored vertices as their y minus the origin y,
                    // stopping at the shortest of the three arrays.
                    for (int i = 0; i < heighMap.Length && i < deformableSauce.CurrentMesh.vertices.Length && i < deformableSauce.OriginMesh.vertices.Length; i++)
                    {
                        heighMap[i] = deformableSauce.CurrentMesh.vertices[i].y - deformableSauce.OriginMesh.vertices[i].y;
                    }

                    deformableSauce.CurrentPercentage.Value = deformableSauce.PreviewPercentage;
                }
                else
                {
                    // Origin and Completed first snapshot the working mesh into Preview, so a
                    // later Previous can return to it.
                    Array.Resize(ref deformableSauce.PreviewMesh.vertices, deformableSauce.CurrentMesh.vertices.Length);

                    for (int i = 0; i < deformableSauce.CurrentMesh.vertices.Length; i++)
                    {
                        deformableSauce.PreviewMesh.vertices[i] = deformableSauce.CurrentMesh.vertices[i];
                    }

                    Array.Resize(ref deformableSauce.PreviewMesh.colors, deformableSauce.CurrentMesh.colors.Length);

                    for (int i = 0; i < deformableSauce.CurrentMesh.colors.Length; i++)
                    {
                        deformableSauce.PreviewMesh.colors[i] = deformableSauce.CurrentMesh.colors[i];
                    }

                    if (state == SauceState.Origin)
                    {
                        // Origin puts back the untouched mesh, zeroes the heights and resets both
                        // percentages.
                        Array.Resize(ref deformableSauce.CurrentMesh.vertices, deformableSauce.OriginMesh.vertices.Length);

                        for (int i = 0; i < deformableSauce.OriginMesh.vertices.Length; i++)
                        {
                            deformableSauce.CurrentMesh.vertices[i] = deformableSauce.OriginMesh.vertices[i];
                        }

                        Array.Resize(ref deformableSauce.CurrentMesh.colors, deformableSauce.OriginMesh.colors.Length);

                        for (int i = 0; i < deformableSauce.OriginMesh.colors.Length; i++)
                        {
                            deformableSauce.CurrentMesh.colors[i] = deformableSauce.OriginMesh.colors[i];
                        }

                        heighMap = new float[mesh.vertexCount];

                        deformableSauce.CurrentPercentage.Value = 0f;

                        deformableSauce.PreviewPercentage = 0f;
                    }
                    else if (state == SauceState.Completed && deformableSauce.CurrentPercentage.Value < 1f)
                    {
                        // Tweens CurrentPercentage to 1 over one second. Already full surfaces
                        // skip this and only get the push below.
                        CompletedTweener = DOTween.To(() => deformableSauce.CurrentPercentage.Value, setter => deformableSauce.CurrentPercentage.Value = setter, 1f, 1f).
                        OnUpdate(() => {

                            for (int i = 0; i < deformableSauce.CurrentMesh.vertices.Length; i++)
                            {
                                // Only vertices whose origin normal faces up rise; the others are
                                // held at the origin with zero height.
                                if (Vector3.Dot(deformableSauce.OriginMesh.normals[i], Vector3.up) >= 0f)
                                {
                                    float height = 0f;

                                    // Target height rises with the tween. Example: percentage 0.4
                                    // and BumpHeight 0.2 give 0.08, applied only where a vertex is
                                    // lower.
                                    height = deformableSauce.CurrentPercentage.Value * deformableSauce.BumpHeight;

                                    if (height > heighMap[i])
                                    {
                                        deformableSauce.CurrentMesh.vertices[i] = deformableSauce.OriginMesh.vertices[i] + new Vector3(0f, height, 0f);

                                        heighMap[i] = height;
                                    }
                                }
                                else
                                {
                                    deformableSauce.CurrentMesh.vertices[i] = deformableSauce.OriginMesh.vertices[i];

                                    heighMap[i] = 0f;
                                }

                                // A clear colour counts as no sauce and takes the sauce colour
                                // directly; any other colour is blended with it.
                                deformableSauce.CurrentMesh.colors[i] = deformableSauce.CurrentMesh.colors[i] == Color.clear ? deformableSauce.Color.Value : deformableSauce.CurrentMesh.colors[i].Blend(deformableSauce.Color.Value);
                            }

                            deformableSauce.PreviewPercentage = deformableSauce.CurrentPercentage.Value;

                            option.SetValueAndForceNotify(DeformableSauceOption.OnlyUpdateMesh);
                        }).
                        OnComplete(() => {

                            for (int i = 0; i < deformableSauce.CurrentMesh.vertices.Length; i++)
                            {
                                if (Vector3.Dot(deformableSauce.OriginMesh.normals[i], Vector3.up) >= 0f)
                                {
                                    // At the end every upward vertex sits exactly BumpHeight above
                                    // the origin, whatever height the tween reached.
                                    deformableSauce.CurrentMesh.vertices[i] = deformableSauce.OriginMesh.vertices[i] + new Vector3(0f, deformableSauce.BumpHeight, 0f);

                                    heighMap[i] = deformableSauce.BumpHeight;
                                }
                                else
                                {
                                    deformableSauce.CurrentMesh.vertices[i] = deformableSauce.OriginMesh.vertices[i];

                                    heighMap[i] = 0f;
                                }

                                deformableSauce.CurrentMesh.colors[i] = deformableSauce.CurrentMesh.colors[i] == Color.clear ? deformableSauce.Color.Value : deformableSauce.CurrentMesh.colors[i].Blend(deformableSauce.Color.Value);
                            }

                            deformableSauce.CurrentPercentage.Value = 1f;

                            deformableSauce.PreviewPercentage = 1f;

                            // The full push refits the colliders to the filled mesh.
                            option.SetValueAndForceNotify(DeformableSauceOption.UpdateAll);
                        });
                    }
                }

                // Runs after every handled state, so the Unity mesh and colliders always match the
                // result.
                option.SetValueAndForceNotify(DeformableSauceOption.UpdateAll);

            }).AddTo(Disposer).AddTo(deformableSauce.Disposer);

            // Skips the first value delivered and ignores hits while the surface is not
            // Interactive.
            deformableSauce.HitPosition.DistinctUntilChanged().Skip(1).Where(_ => deformableSauce.Interactive).Subscribe(pos => {

                // The hit is stored in the surface's local space, matching the mesh vertices that
                // Update measures it against.
                var localPos = deformableSauce.transform.InverseTransformPoint(pos);

                var v = new Vector2(localPos.x, localPos.z);

               // A hit within 0.0001 in the XZ plane of any pending entry, for any surface, is
               // dropped.
               foreach (var deformSauce in DeformSauceList)
                {
                    if (Vector2.Distance(v, deformSauce.HitVector2) < 0.0001f)
                        return;
                }

                // Each entry shares the surface's current height map array and option property, so
                // its spread builds on earlier hits and pushes through this surface's subscriber.
                DeformSauceList.Add(new DeformSauce()
                {
                    DeformableSauceComponent = deformableSauce,
                    HitPoint = localPos,
                    HitVector2 = v,
                    HeighMap = heighMap,
                    Option = option,
                    BumpRange = bumpRange,
                    VertexCount = mesh.vertexCount
                });

                // Moves the Low-performance window to the six newest entries; a negative value is
                // replaced by 0 in Update.
                index = DeformSauceList.Count - 1 - max;
                
                // Transitioning marks a spread in progress until Update sets Idle.
                deformableSauce.State.Value = SauceState.Transitioning;

            }).AddTo(Disposer).AddTo(deformableSauce.Disposer);

        }).AddTo(Disposer);
    }

    /// <summary>
    /// Advances each pending spread one frame, or only the window from index on Low performance.
    /// </summary>
    void Update()
    {
        if (DeformSauceList.Count > 0)
        {
            for (int i = 0; i < DeformSauceList.Count; i++)
            {
 
                if(this.QualitySettingsSystem.Performance.Value == DevicePerformance.Low)
                {
                    // Writes back an in-range start. Example: three entries give index 3 - 1 - 5 =
                    // -3, replaced by 0, so all three run.
                    index = index >= 0 && index < DeformSauceList.Count ? index : 0;
                    if(i - index < min || i - index > max)
                    {
                        continue;
                    }
                }

                var deformSauce = DeformSauceList[i];

                    // An entry is finished once its radius passes BumpRange; otherwise it widens
                    // this frame.
                    if (deformSauce.Range > deformSauce.DeformableSauceComponent.BumpRange)
                    {
                        CompletedDeformSauceList.Add(deformSauce);

                        // The finished result becomes the new preview snapshot, and the old
                        // percentage becomes the preview percentage.
                        Array.Resize(ref deformSauce.DeformableSauceComponent.PreviewMesh.vertices, deformSauce.DeformableSauceComponent.CurrentMesh.vertices.Length);

                        for (int f = 0; f < deformSauce.DeformableSauceComponent.CurrentMesh.vertices.Length; f++)
                        {
                            deformSauce.DeformableSauceComponent.PreviewMesh.vertices[f] = deformSauce.DeformableSauceComponent.CurrentMesh.vertices[f];
                        }

                        Array.Resize(ref deformSauce.DeformableSauceComponent.PreviewMesh.colors, deformSauce.DeformableSauceComponent.CurrentMesh.colors.Length);

                        for (int f = 0; f < deformSauce.DeformableSauceComponent.CurrentMesh.colors.Length; f++)
                        {
                            deformSauce.DeformableSauceComponent.PreviewMesh.colors[f] = deformSauce.DeformableSauceComponent.CurrentMesh.colors[f];
                        }

                        deformSauce.DeformableSauceComponent.PreviewPercentage = deformSauce.DeformableSauceComponent.CurrentPercentage.Value;

                        float sum = 0f;
                        for (int f = 0; f < deformSauce.HeighMap.Length; f++)
                        {
                            sum += deformSauce.HeighMap[f];
                        }

                        // Fill is average height over BumpHeight. Example: 100 vertices,
                        // BumpHeight 0.1 and a height sum of 5 give 5 / (0.1 * 100) = 0.5.
                        deformSauce.DeformableSauceComponent.CurrentPercentage.Value = sum / (deformSauce.DeformableSauceComponent.BumpHeight * deformSauce.VertexCount);

                        deformSauce.DeformableSauceComponent.State.Value = SauceState.Idle;
                    }
                    else
                    {
                        // The radius grows by SpreadSpeed units per second, independent of frame
                        // rate.
                        deformSauce.Range += deformSauce.DeformableSauceComponent.SpreadSpeed * Time.deltaTime;

                        for (int f = 0; f < deformSauce.DeformableSauceComponent.CurrentMesh.vertices.Length; f++)
                        {
                            // Downward vertices are not moved but get full height, so they count
                            // as filled in the percentage.
                            if (Vector3.Dot(deformSauce.DeformableSauceComponent.CurrentMesh.normals[f], Vector3.up) < 0f)
                            {
                                deformSauce.HeighMap[f] = deformSauce.DeformableSauceComponent.BumpHeight;
                                continue;
                            }

                            deformSauce.Vertice = deformSauce.DeformableSauceComponent.CurrentMesh.vertices[f];

                            // Distance is measured in the local XZ plane, so height does not
                            // affect it.
                            deformSauce.Dist = Vector2.Distance(new Vector2(deformSauce.Vertice.x, deformSauce.Vertice.z), deformSauce.HitVector2);

                            // Only vertices inside the current radius are touched, so the sauce
                            // widens outward from the hit.
                            if (deformSauce.Dist < deformSauce.Range) 
                            {
                                deformSauce.Coefficient = Mathf.Clamp01(1f - deformSauce.Dist * deformSauce.BumpRange);

                                if (deformSauce.HeighMap[f] < deformSauce.DeformableSauceComponent.BumpHeight * deformSauce.Coefficient)
                                {
                                    // The rise is BumpHeight times the square root of the
                                    // coefficient, capped at the room left below BumpHeight.
                                    // Example: BumpHeight 0.2 and coefficient 0.75 give about
                                    // 0.173 from zero.
                                    deformSauce.Incresement = Mathf.Clamp(deformSauce.DeformableSauceComponent.BumpHeight * Mathf.Sqrt(deformSauce.Coefficient), 0f, deformSauce.DeformableSauceComponent.BumpHeight - deformSauce.HeighMap[f]);
                    
                                    deformSauce.Vertice.y += deformSauce.Incresement;

                                    deformSauce.DeformableSauceComponent.CurrentMesh.vertices[f] = deformSauce.Vertice;

                                    deformSauce.HeighMap[f] += deformSauce.Incresement;

                                    deformSauce.DeformableSauceComponent.CurrentMesh.colors[f] = deformSauce.DeformableSauceComponent.CurrentMesh.colors[f] == Color.clear ? deformSauce.DeformableSauceComponent.Color.Value : deformSauce.DeformableSauceComponent.CurrentMesh.colors[f].Blend(deformSauce.DeformableSauceComponent.Color.Value);
                                }
                                else if (deformSauce.DeformableSauceComponent.CurrentMesh.colors[f] != Color.clear)
                                {
                                    // Vertices already high enough only have their colour tinted,
                                    // with weight 1 - coefficient^4. Example: coefficient 0.5
                                    // gives 0.9375.
                                    deformSauce.DeformableSauceComponent.CurrentMesh.colors[f] = deformSauce.DeformableSauceComponent.CurrentMesh.colors[f].Blend(deformSauce.DeformableSauceComponent.Color.Value, 1f - Mathf.Pow(deformSauce.Coefficient, 4f));
                                }
                            }
                        }

                        // Forced notification pushes the mesh every frame, even though the value
                        // is the same each time.
                        deformSauce.Option.SetValueAndForceNotify(DeformableSauceOption.OnlyUpdateMesh);
                    }
                }

            // Finished entries are removed after the loop, since the list cannot change while it
            // is indexed.
            foreach (var deformSauce in CompletedDeformSauceList)
            {
                DeformSauceList.Remove(deformSauce);
            }

            CompletedDeformSauceList.Clear();
        }
        else
        {
            // With nothing pending, the window starts from the beginning again.
            index = 0;
        }
    } 
}
