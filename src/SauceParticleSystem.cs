/*
 * Turns collision records added to SauceParticleComponent.Particles into sauce particles that
 * stick to the object that was hit. Once the simulation-space transform is known, each recipe
 * start warms up per-prefab pools whose size is scaled by device performance. Each new record is
 * matched against the live particles of its emitter. A match takes a pooled instance and
 * reconfigures it to a long lifetime in local space. The instance is parented to the hit object
 * and placed at the hit point or at a random mesh vertex, then emitted or played and announced as
 * a SauceAddRecord. LateUpdate keeps placed systems alive, resets clear caches and destroy pools,
 * and a destroyed instance is replaced unless the application is quitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class SauceParticleSystem : SystemBehaviour
{
    [Inject]
    private StreamSystem StreamSystem { get; set; }
    [Inject]
    public StageNavigationEntities StageNavigationEntities { get; set; }
    [Inject]
    public QualitySettingsSystem QualitySettingsSystem { get; set; }

    /// <summary>
    /// Used as duration, start lifetime and the refill value in LateUpdate, so placed sauce
    /// effectively never expires.
    /// </summary>
    private const int LifeTime = 100;

    private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Holds the warm-up subscription and every instance's OnDestroy replacement hook. Clearing it
    /// before destroying pools keeps destroyed instances from refilling Pool.
    /// </summary>
    private CompositeDisposable SauceDisposer = new CompositeDisposable();
    private IGroup SauceParticleEntities;
    private IGroup SauceSimulationSpaceEntities;
    private Transform SauceSimulationSpace;
    /// <summary>
    /// One reusable mesh into which skinned renderers bake their current pose.
    /// </summary>
    private Mesh BakeMesh;
    /// <summary>
    /// Multiplies each component's WarmUpCount; for example a count of 10 on a Low device gives 5
    /// instances.
    /// </summary>
    private float WarmUpScale = 1f;
    /// <summary>
    /// Counter for sorting orders. The first prefab seen gets 3, the next 4, and so on, via
    /// OrderInLayerTable.
    /// </summary>
    private int OrderInLayer = 2;
    private int RandomIndex;
    private Vector3 Direction;
    /// <summary>
    /// Shared buffer for reading emitter particles; replaced with a 500-slot array each time a
    /// sauce entity is added.
    /// </summary>
    private ParticleSystem.Particle[] Particles = new ParticleSystem.Particle[0];
    /// <summary>
    /// Placed particle systems that LateUpdate keeps alive; destroyed ones are pruned there.
    /// </summary>
    private List<ParticleSystem> UpdateParticles = new List<ParticleSystem>();
    private List<ParticleSystem> RemoveUpdateParticles = new List<ParticleSystem>();
    private int NumParticlesAlive;
    private int NumCollisionEvents;
    private List<ParticleCollisionEvent> CollisionEvents = new List<ParticleCollisionEvent>();
    private List<GameObject> SelectedSauceParticles = new List<GameObject>();
    private List<GameObject> RemoveSauceParticles = new List<GameObject>();
    private Dictionary<GameObject, ParticleSystem> SauceTable = new Dictionary<GameObject, ParticleSystem>();
    /// <summary>
    /// Name of the child under a hit object that is preferred as the attachment parent.
    /// </summary>
    private const string Anchor = "Anchor";
    private const string Untagged = "Untagged";
    /// <summary>
    /// These caches are keyed by hit object and may hold null; a cached null is looked up again on
    /// the next hit.
    /// </summary>
    private Dictionary<GameObject, AbsorbComponent> AbsorbComponentTable = new Dictionary<GameObject, AbsorbComponent>();
    private Dictionary<GameObject, MeshFilter> MeshFilterTable = new Dictionary<GameObject, MeshFilter>();
    private Dictionary<GameObject, SkinnedMeshRenderer> SkinnedMeshRendererTable = new Dictionary<GameObject, SkinnedMeshRenderer>();
    private Dictionary<GameObject, int> OrderInLayerTable = new Dictionary<GameObject, int>();
    /// <summary>
    /// GetParticles fills at most the array length, so only the first 500 particles of a placed
    /// system are read each frame.
    /// </summary>
    private ParticleSystem.Particle[] LateUpdateParticles = new ParticleSystem.Particle[500];

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        this.BakeMesh = new Mesh();
        this.SauceSimulationSpaceEntities = this.CreateGroup(typeof(SauceSimulationSpace), typeof(ViewComponent));
        this.SauceParticleEntities = this.CreateGroup(typeof(SauceParticleComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        this.SauceSimulationSpaceEntities.OnAdd().Subscribe(entity =>
        {
            ViewComponent viewComponent = entity.GetComponent<ViewComponent>();
            this.SauceSimulationSpace = viewComponent.Transforms.FirstOrDefault();
            if (this.SauceSimulationSpace != null)
            {
                this.OnDependenciesLoaded();
            }
        }).AddTo(this.Disposer);
    }

    /// <summary>
    /// Runs after Update each frame for every placed system. Destroyed systems are queued and
    /// removed after the loop so the list is not changed during enumeration.
    /// </summary>
    private void LateUpdate()
    {
        if (this.UpdateParticles != null && this.UpdateParticles.Count > 0)
        {
            foreach (ParticleSystem ps in this.UpdateParticles)
            {
                if (ps == null)
                {
                    this.RemoveUpdateParticles.Add(ps);
                    continue;
                }
                int count = ps.GetParticles(this.LateUpdateParticles);
                for (int i = 0; i < count; i++)
                {
                    // With local simulation space, a zero position pins each particle to its
                    // system's transform, which is the placement point.
                    this.LateUpdateParticles[i].position = Vector3.zero;
                    // A particle is refilled if it would expire within one fixed timestep or the
                    // system is stopped. For example, 0.01 remaining with a fixedDeltaTime of 0.02
                    // gives -0.01, so it is reset to 100.
                    if (this.LateUpdateParticles[i].remainingLifetime - Time.fixedDeltaTime <= 0f || !ps.isPlaying)
                    {
                        this.LateUpdateParticles[i].remainingLifetime = SauceParticleSystem.LifeTime;
                    }
                }
                ps.SetParticles(this.LateUpdateParticles, count);
                if (!ps.isPlaying)
                {
                    // Restarts any stopped system so its pinned particles keep being simulated.
                    ps.Play();
                }
            }
            foreach (ParticleSystem ps in this.RemoveUpdateParticles)
            {
                this.UpdateParticles.Remove(ps);
            }
            this.RemoveUpdateParticles.Clear();
        }
    }

    private void OnDependenciesLoaded()
    {
        // WarmUpScale is reset to 1 before the checks, so any level other than Medium or Low
        // returns to full warm-up.
        this.QualitySettingsSystem.Performance.DistinctUntilChanged().Subscribe(performance =>
        {
            this.WarmUpScale = 1f;
            if (performance == DevicePerformance.Medium)
            {
                this.WarmUpScale = 0.75f;
            }
            else if (performance == DevicePerformance.Low)
            {
                this.WarmUpScale = 0.5f;
            }
        }).AddTo(this.Disposer);
        // The camera branch yields false and the restart branch true; true destroys pooled
        // instances in the same frame.
        Observable.Merge(
            this.StreamSystem.CameraStream.Where(cameraComponent => cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Cleaning && cameraComponent.State.Value == CameraState.Idle).Select(_ => false),
            this.StreamSystem.RecipeRestartedAndFaded.Where(entity => entity != null).Select(_ => true)
        ).Subscribe(immediately =>
        {
            this.SauceTable.Clear();
            this.AbsorbComponentTable.Clear();
            this.MeshFilterTable.Clear();
            this.SkinnedMeshRendererTable.Clear();
            // Clearing here disposes the OnDestroy hooks of existing instances before the
            // destruction below, so those instances are not replaced.
            this.SauceDisposer.Clear();
            // Clears pending collision records of each sauce entity that the group's OnAdd
            // delivers. This subscription lives until the next recipe start clears SauceDisposer.
            this.SauceParticleEntities.OnAdd().Select(entity => entity.GetComponent<SauceParticleComponent>()).Where(sp => sp.Prefab != null).Subscribe(sp =>
            {
                sp.Particles.Clear();
            }).AddTo(this.Disposer).AddTo(this.SauceDisposer);
            if (!immediately)
            {
                // ToList snapshots the lists so the coroutine still has them after Pool.Clear
                // empties the dictionary.
                this.StartCoroutine(DestroyUtilities.Destroy(this.Pool.Values.ToList()));
            }
            else
            {
                foreach (List<GameObject> sauceParticles in this.Pool.Values.ToList())
                {
                    foreach (GameObject sauce in sauceParticles)
                    {
                        GameObject.Destroy(sauce);
                    }
                }
            }
            this.Pool.Clear();
        }).AddTo(this.Disposer);
        this.StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(e =>
        {
            var recipeTag = e.GetComponent<RecipeTagComponent>();
            // Caches are rebuilt per recipe. Clearing SauceDisposer drops the previous recipe's
            // warm-up subscription and the replacement hooks of instances it created.
            this.SauceTable.Clear();
            this.AbsorbComponentTable.Clear();
            this.MeshFilterTable.Clear();
            this.SkinnedMeshRendererTable.Clear();
            this.SauceDisposer.Clear();
            // Accepts untagged entities or those tagged with the starting recipe's name, and only
            // those with a prefab.
            this.SauceParticleEntities.OnAdd().Where(entity => !entity.HasComponent<RecipeTagComponent>() || (entity.HasComponent<RecipeTagComponent>() && entity.GetComponent<RecipeTagComponent>().RecipeName == recipeTag.RecipeName)).Select(entity => entity.GetComponent<SauceParticleComponent>()).Where(sp => sp.Prefab != null).Subscribe(sp =>
            {
                // Reuses an existing list for the prefab, so instances that survived are kept
                // rather than recreated.
                List<GameObject> sauceParticles = !this.Pool.ContainsKey(sp.Prefab) ? new List<GameObject>() : this.Pool[sp.Prefab];
                // The count is truncated; for example 0.75 × 5 = 3.75 gives 3. With a count of 0
                // the body never runs, and the prefab gets no Pool entry.
                for (int i = 0; i < (int)(this.WarmUpScale * sp.WarmUpCount); i++)
                {
                    // Only missing slots or destroyed entries get a new instance; live ones stay,
                    // and entries beyond the count are left as they are.
                    if (i >= sauceParticles.Count || sauceParticles[i] == null)
                    {
                        GameObject instance = this.CreateInstantiate(sp);
                        if (i < sauceParticles.Count)
                        {
                            sauceParticles[i] = instance;
                        }
                        else
                        {
                            sauceParticles.Add(instance);
                        }
                    }
                    if (this.Pool.ContainsKey(sp.Prefab))
                    {
                        this.Pool[sp.Prefab] = sauceParticles;
                    }
                    else
                    {
                        this.Pool.Add(sp.Prefab, sauceParticles);
                    }
                }
            }).AddTo(this.Disposer).AddTo(this.SauceDisposer);
        }).AddTo(this.Disposer);
        this.SauceParticleEntities.OnAdd().Select(entity => entity.GetComponent<SauceParticleComponent>()).Where(sp => sp.Prefab != null).Subscribe(sp =>
        {
            int i = 0;
            int j = 0;
            this.Particles = new ParticleSystem.Particle[500];
            // Handles each record that arrives with a non-null emitter.
            sp.Particles.ObserveAdd().Select(p => p.Value).Where(part => part.Origin != null).Subscribe(part =>
            {
                // Reads the emitter's live particles and its collision events with the hit object;
                // both counts bound the loops below.
                this.NumParticlesAlive = part.Origin.GetParticles(this.Particles);
                this.NumCollisionEvents = part.Origin.GetCollisionEvents(part.HitObject, this.CollisionEvents);
                for (i = 0; i < this.NumCollisionEvents; i++)
                {
                    part.CollisionCount++;
                    // Culling limit: once collisions divided by live particles reach 1 - Culling,
                    // the record is removed and handling stops. For example, with Culling 0.8 and
                    // 10 live particles, the second collision gives 0.2 and ends it. With no live
                    // particles, 1/0 is infinity and ends it at once.
                    if (part.CollisionCount / (float)this.NumParticlesAlive >= 1f - sp.Culling)
                    {
                        sp.Particles.Remove(part);
                        part.CollisionCount = 0;
                        return;
                    }
                    for (j = 0; j < this.NumParticlesAlive; j++)
                    {
                        // The emitter simulates in the custom space, so positions are converted to
                        // world space first. Unity's Vector3 equality tolerates tiny differences.
                        if (this.SauceSimulationSpace.TransformPoint(this.Particles[j].position) == this.CollisionEvents[i].intersection)
                        {
                            ParticleSystem ps = null;
                            // Takes an instance from the pool the same way PourSauceSystem does.
                            // SelectedSauceParticles then aliases the pool's list, and destroyed
                            // entries are pruned.
                            if (this.Pool.TryGetValue(sp.Prefab, out this.SelectedSauceParticles))
                            {
                                foreach (GameObject sauceParticle in this.SelectedSauceParticles)
                                {
                                    if (sauceParticle != null)
                                    {
                                        if (this.SauceTable.ContainsKey(sauceParticle)) 
                                        {
                                            ps = this.SauceTable[sauceParticle];
                                        }
                                        if (ps == null)
                                        {
                                            ps = sauceParticle.GetComponent<ParticleSystem>();
                                            if (this.SauceTable.ContainsKey(sauceParticle))
                                            {
                                                this.SauceTable[sauceParticle] = ps;
                                            }
                                            else
                                            {
                                                this.SauceTable.Add(sauceParticle, ps);
                                            }
                                        }
                                        if (ps != null)
                                        {
                                            break;
                                        }
                                    }
                                    this.RemoveSauceParticles.Add(sauceParticle);
                                }
                                foreach (GameObject item in this.RemoveSauceParticles)
                                {
                                    this.SelectedSauceParticles.Remove(item);
                                }
                                this.RemoveSauceParticles.Clear();
                                if (ps != null)
                                {
                                    ParticleSystem.SizeOverLifetimeModule sizeModule = ps.sizeOverLifetime;
                                    ParticleSystem.ColorOverLifetimeModule colorModule = ps.colorOverLifetime;
                                    ParticleSystem.CollisionModule collisionModule = ps.collision;
                                    ParticleSystem.MainModule mainModule = ps.main;
                                    // Size and color animation are turned off and lifetime is made
                                    // long so the placed particle keeps its look. Local space lets
                                    // LateUpdate pin particles to the transform.
                                    sizeModule.enabled = false;
                                    colorModule.enabled = false;
                                    mainModule.duration = SauceParticleSystem.LifeTime;
                                    mainModule.startLifetime = SauceParticleSystem.LifeTime;
                                    mainModule.simulationSpace = ParticleSystemSimulationSpace.Local;
                                    // Non-mixing sauces, and mixing sauces that hit an untagged
                                    // object on the base food layer, stick at the exact hit point.
                                    // They go under the Anchor child when one exists. Other hits
                                    // are placed on the object's mesh.
                                    if (!sp.CanMix || (sp.CanMix && part.HitObject.layer == LayerUtilities.FoodLayerBase && part.HitObject.tag == SauceParticleSystem.Untagged))
                                    {
                                        ps.transform.SetParent(part.HitObject.transform.Find(SauceParticleSystem.Anchor) ?? part.HitObject.transform);
                                        ps.transform.position = this.CollisionEvents[i].intersection;
                                        ps.transform.localScale = Vector3.one;
                                        ps.transform.LookAt(this.CollisionEvents[i].intersection + this.CollisionEvents[i].normal);
                                    }
                                    else
                                    {
                                        AbsorbComponent absorbComponent = null;
                                        if (this.AbsorbComponentTable.ContainsKey(part.HitObject))
                                        {
                                            absorbComponent = this.AbsorbComponentTable[part.HitObject];
                                        }
                                        if (absorbComponent == null)
                                        {
                                            absorbComponent = part.HitObject.transform.GetComponentInChildren<AbsorbComponent>();
                                            if (this.AbsorbComponentTable.ContainsKey(part.HitObject))
                                            {
                                                this.AbsorbComponentTable[part.HitObject] = absorbComponent;
                                            }
                                            else
                                            {
                                                this.AbsorbComponentTable.Add(part.HitObject, absorbComponent);
                                            }
                                        }
                                        // Mesh search order: the cache for the hit object, then
                                        // the cache for its parent, its own MeshFilter, a child
                                        // MeshFilter, its own and then a child
                                        // SkinnedMeshRenderer, and last the parent's MeshFilter. A
                                        // mesh found on the parent switches HitObject to the
                                        // parent.
                                        MeshFilter meshfilter = null;
                                        if (this.MeshFilterTable.ContainsKey(part.HitObject))
                                        {
                                            meshfilter = this.MeshFilterTable[part.HitObject];
                                        }
                                        if (meshfilter == null && part.HitObject.transform.parent != null && this.MeshFilterTable.ContainsKey(part.HitObject.transform.parent.gameObject))
                                        {
                                            meshfilter = this.MeshFilterTable[part.HitObject.transform.parent.gameObject];
                                            if (meshfilter != null)
                                            {
                                                part.HitObject = part.HitObject.transform.parent.gameObject;
                                            }
                                        }
                                        if (meshfilter == null)
                                        {
                                            meshfilter = part.HitObject.GetComponent<MeshFilter>();
                                            if (this.MeshFilterTable.ContainsKey(part.HitObject))
                                            {
                                                this.MeshFilterTable[part.HitObject] = meshfilter;
                                            }
                                            else
                                            {
                                                this.MeshFilterTable.Add(part.HitObject, meshfilter);
                                            }
                                        }
                                        if (meshfilter == null)
                                        {
                                            meshfilter = part.HitObject.transform.GetComponentInChildren<MeshFilter>();
                                            if (this.MeshFilterTable.ContainsKey(part.HitObject))
                                            {
                                                this.MeshFilterTable[part.HitObject] = meshfilter;
                                            }
                                            else
                                            {
                                                this.MeshFilterTable.Add(part.HitObject, meshfilter);
                                            }
                                        }
                                        SkinnedMeshRenderer skinnedmesh = null;
                                        if (meshfilter == null)
                                        {
                                            if (this.SkinnedMeshRendererTable.ContainsKey(part.HitObject))
                                            {
                                                skinnedmesh = this.SkinnedMeshRendererTable[part.HitObject];
                                            }
                                            if (skinnedmesh == null)
                                            {
                                                skinnedmesh = part.HitObject.GetComponent<SkinnedMeshRenderer>();
                                                if (this.SkinnedMeshRendererTable.ContainsKey(part.HitObject))
                                                {
                                                    this.SkinnedMeshRendererTable[part.HitObject] = skinnedmesh;
                                                }
                                                else
                                                {
                                                    this.SkinnedMeshRendererTable.Add(part.HitObject, skinnedmesh);
                                                }
                                            }
                                        }
                                        if (meshfilter == null && skinnedmesh == null)
                                        {
                                            skinnedmesh = part.HitObject.GetComponentInChildren<SkinnedMeshRenderer>();
                                            if (this.SkinnedMeshRendererTable.ContainsKey(part.HitObject))
                                            {
                                                this.SkinnedMeshRendererTable[part.HitObject] = skinnedmesh;
                                            }
                                            else
                                            {
                                                this.SkinnedMeshRendererTable.Add(part.HitObject, skinnedmesh);
                                            }
                                        }
                                        if (meshfilter == null && skinnedmesh == null && part.HitObject.transform.parent != null)
                                        {
                                            meshfilter = part.HitObject.transform.parent.GetComponent<MeshFilter>();
                                            if (meshfilter != null)
                                            {
                                                part.HitObject = part.HitObject.transform.parent.gameObject;
                                                if (this.MeshFilterTable.ContainsKey(part.HitObject))
                                                {
                                                    this.MeshFilterTable[part.HitObject] = meshfilter;
                                                }
                                                else
                                                {
                                                    this.MeshFilterTable.Add(part.HitObject, meshfilter);
                                                }
                                            }
                                        }
                                        // Parents under the absorb container when one exists and
                                        // its value is set; otherwise under the hit object.
                                        ps.transform.SetParent(absorbComponent != null ? absorbComponent.Container.Value ?? part.HitObject.transform : part.HitObject.transform);
                                        if (meshfilter != null)
                                        {
                                            // Picks a random vertex; the int Range excludes the
                                            // upper bound. The instance is placed at that vertex,
                                            // facing along its normal in world space.
                                            this.RandomIndex = UnityEngine.Random.Range(0, meshfilter.mesh.vertexCount);
                                            this.Direction = meshfilter.transform.TransformDirection(meshfilter.mesh.normals[this.RandomIndex]);
                                            ps.transform.position = meshfilter.transform.TransformPoint(meshfilter.mesh.vertices[this.RandomIndex]);
                                            ps.transform.LookAt(ps.transform.position + this.Direction);
                                        }
                                        else if (skinnedmesh != null)
                                        {
                                            // Skinned meshes are baked first, so the vertex
                                            // reflects the current animated pose.
                                            skinnedmesh.BakeMesh(this.BakeMesh);
                                            this.RandomIndex = UnityEngine.Random.Range(0, this.BakeMesh.vertexCount);
                                            this.Direction = skinnedmesh.transform.TransformDirection(this.BakeMesh.normals[this.RandomIndex]);
                                            ps.transform.position = skinnedmesh.transform.TransformPoint(this.BakeMesh.vertices[this.RandomIndex]);
                                            ps.transform.LookAt(ps.transform.position + this.Direction);
                                        }
                                        else
                                        {
                                            // Without any mesh, the instance falls back to the
                                            // collision point and its surface normal.
                                            ps.transform.position = this.CollisionEvents[i].intersection;
                                            ps.transform.LookAt(this.CollisionEvents[i].intersection + this.CollisionEvents[i].normal);
                                        }
                                    }
                                    ps.transform.localScale = Vector3.one;
                                    // When the instance still has collisions enabled and the
                                    // component is marked IsCopy, one particle is emitted with the
                                    // matched particle's current size and color. Otherwise the
                                    // instance simply plays.
                                    if (collisionModule.enabled && sp.IsCopy)
                                    {
                                        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams()
                                        {
                                            startSize = this.Particles[j].GetCurrentSize(part.Origin),
                                            startSize3D = this.Particles[j].GetCurrentSize3D(part.Origin),
                                            startColor = this.Particles[j].GetCurrentColor(part.Origin)
                                        };
                                        ps.Emit(emitParams, 1);
                                    }
                                    else
                                    {
                                        ps.Play();
                                    }
                                    this.UpdateParticles.Add(ps);
                                    // Collisions are turned off so the placed instance does not
                                    // react to further hits.
                                    collisionModule.enabled = false;
                                    // Gives the matched flying particle zero lifetime and writes
                                    // the buffer back so it disappears from the emitter.
                                    this.Particles[j].remainingLifetime = 0f;
                                    part.Origin.SetParticles(this.Particles, this.NumParticlesAlive);
                                    // Removes the instance from the pool list, then announces it.
                                    // The break leaves the particle search, and the outer loop
                                    // continues with the next collision event.
                                    this.SelectedSauceParticles.Remove(ps.gameObject);
                                    this.Pool[sp.Prefab] = this.SelectedSauceParticles;
                                    this.EventSystem.Publish(new SauceAddRecord(ps.gameObject));
                                    break;
                                }
                            }
                        }
                    }
                }
            }).AddTo(this.Disposer).AddTo(sp.Disposer);
        }).AddTo(this.Disposer);
    }

    /// <summary>
    /// Creates one pooled instance, caches its ParticleSystem, and leaves it cleared and stopped
    /// until a collision takes it.
    /// </summary>
    private GameObject CreateInstantiate(SauceParticleComponent sp)
    {
        GameObject instance = this.PrefabFactory.Instantiate(sp.Prefab, this.transform, true);
        ParticleSystem ps = instance.GetComponent<ParticleSystem>();
        ParticleSystemRenderer psr = instance.GetComponent<ParticleSystemRenderer>();
        if (this.SauceTable.ContainsKey(instance))
        {
            this.SauceTable[instance] = ps;
        }
        else
        {
            this.SauceTable.Add(instance, ps);
        }
        ps.Clear(true);
        ps.Stop();
        // Every instance of one prefab shares a sorting order; each new prefab takes the next
        // counter value.
        if (this.OrderInLayerTable.ContainsKey(sp.Prefab))
        {
            psr.sortingOrder = this.OrderInLayerTable[sp.Prefab];
        }
        else
        {
            this.OrderInLayer++;
            psr.sortingOrder = this.OrderInLayer;
            this.OrderInLayerTable.Add(sp.Prefab, this.OrderInLayer);
        }
        psr.renderMode = ParticleSystemRenderMode.Billboard;
        psr.alignment = ParticleSystemRenderSpace.Local;
        // If an instance is destroyed while its hook is still subscribed, a replacement is
        // appended to the prefab's pool list, unless the application is quitting. The replacement
        // gets its own hook.
        instance.OnDestroyAsObservable().Subscribe(_ =>
        {
            if (EcsApplication.IsQuitting)
            {
                return;
            }
            this.Pool[sp.Prefab].Add(this.CreateInstantiate(sp));
        }).AddTo(this.Disposer).AddTo(sp.Disposer).AddTo(this.SauceDisposer);
        return instance;
    }
}
