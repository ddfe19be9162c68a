/*
 * Keeps ingredient meshes, colliders, volumes and Rigidbody masses in step with drag, undo, slice
 * and recover events. Four events are merged into OnUpdateMesh, which copies each entity's
 * ShapeComponent mesh into its MeshFilter. FixedSliceCompleted also refits the BoxCollider to the
 * new bounds, and UndoPizzaIngredient builds a fresh collider. Newly added shape entities,
 * OnUpdateMesh entities and IngredientSliced entities get their volume recomputed from the mesh
 * triangles; the volume is stored on SliceComponent, turned into mass and announced with
 * IngredientVolumeChanged.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using UniRx;

/// <summary>
/// Published after an entity's volume and mass have been recomputed.
/// </summary>
public class IngredientVolumeChanged
{
    public IEntity Entity;
    
    public IngredientVolumeChanged(IEntity entity)
    {
        Entity = entity;
    }
}

public class ShapeSystem : SystemBehaviour
{
    /// <summary>
    /// A merged stream that is not shared: each of its two subscriptions below makes its own
    /// subscriptions to the four events.
    /// </summary>
    public System.IObservable<IEntity> OnUpdateMesh;
    public IGroup ShapeEntities;
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        ShapeEntities = CreateGroup(typeof(ShapeComponent), typeof(SliceComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        OnUpdateMesh = EventSystem.OnEvent<DragOutsideStart>()
            .Select(e => e.Entity)
            .Merge(
            EventSystem.OnEvent<UndoPizzaIngredient>()
                .Select(e => e.Entity))

            .Merge(
                EventSystem.OnEvent<FixedSliceCompleted>()
                    .Select(e => e.Entity))

            .Merge(
                EventSystem.OnEvent<RecoverIngredientEvent>()
                    .Select(e => e.Entity));
        
        // Skips entities with no shape mesh or no vertices, so the live mesh is never cleared and
        // then left empty.
        OnUpdateMesh
            .Where(
                entity => entity.HasComponent<ShapeComponent>() &&
                          entity.HasComponent<MeshFilter>() &&
                          entity.GetComponent<ShapeComponent>().ShapeMesh != null &&
                          entity.GetComponent<ShapeComponent>().ShapeMesh.vertices != null &&
                          entity.GetComponent<ShapeComponent>().ShapeMesh.vertices.Length > 0)
            .Subscribe(entity =>
            {
                var shape = entity.GetComponent<ShapeComponent>();
                var filter = entity.GetComponent<MeshFilter>();
                // Reading filter.mesh gives the filter its own mesh instance, so the shared asset
                // is not edited.
                var mesh = filter.mesh;
                // Clearing first stops the old triangles from indexing past a shorter new vertex
                // array.
                mesh.Clear();
                
                mesh.subMeshCount = shape.ShapeMesh.subMeshCount;
                mesh.vertices = shape.ShapeMesh.vertices;
                mesh.normals = shape.ShapeMesh.normals;
                mesh.triangles = shape.ShapeMesh.triangles;
                mesh.uv = shape.ShapeMesh.uvs;
                mesh.colors = shape.ShapeMesh.colors;

                filter.mesh = mesh;
            })
            .AddTo(Disposer);
        
        EventSystem.OnEvent<FixedSliceCompleted>()
            .Select(e => e.Entity)
            .Where(entity => entity.HasComponent<BoxCollider>())
            .Subscribe(entity =>
            {
                var collider = entity.GetComponent<BoxCollider>();
                var filter = entity.GetComponent<MeshFilter>();

                if (collider == null || filter == null) return;

                // Fits the collider's center and size to the updated mesh bounds.
                collider.center = filter.mesh.bounds.center;
                collider.size = filter.mesh.bounds.size;
            })
            .AddTo(Disposer);

        EventSystem.OnEvent<UndoPizzaIngredient>()
            .Select(e => e.Entity)
            .Subscribe(entity =>
            {
                var ingredient = entity.GetComponent<ViewComponent>().Transforms[0];
                var filter = entity.GetComponent<MeshFilter>();
                
                if (entity.HasComponent<FoodTypeComponent>() && entity.GetComponent<FoodTypeComponent>().Type == FoodType.Lettuce)
                {
                    ingredient.gameObject.CreateBoxCollider(filter.mesh, 0.2f, 0.9f);
                }
                else
                {
                    ingredient.gameObject.CreateBoxCollider(filter.mesh, 0.2f, 0.7f);
                }
            })
            .AddTo(Disposer);
            
        // Volume is recomputed when an entity is added, on every OnUpdateMesh event and on
        // IngredientSliced, for entities that have a MeshFilter or a SkinnedMeshRenderer.
        ShapeEntities.OnAdd().Merge(OnUpdateMesh)
                .Merge(EventSystem.OnEvent<IngredientSliced>().Select(e => e.Entity))
            .Where(entity => entity.HasComponent<SliceComponent>() &&
                             (entity.HasComponent<MeshFilter>() || entity.HasComponent<SkinnedMeshRenderer>()))
            .Subscribe(entity =>
            {
                float volume = 0;
                var slice = entity.GetComponent<SliceComponent>();
                
                // TransformDataComponent supplies the scale; otherwise zero is passed, which makes
                // GetVolumeOfMesh fall back to the transform's localScale.
                if (entity.HasComponent<TransformDataComponent>())
                {
                    var data = entity.GetComponent<TransformDataComponent>();
                    // The MeshFilter mesh is preferred; the skinned renderer's sharedMesh is used
                    // only when there is no filter.
                    volume = GetVolumeOfMesh(slice.transform, 
                        !entity.HasComponent<MeshFilter>() ? 
                            entity.GetComponent<SkinnedMeshRenderer>().sharedMesh :
                            entity.GetComponent<MeshFilter>().mesh,
                        data.LocalScale
                    );
                }
                else
                {
                    volume = GetVolumeOfMesh(slice.transform,
                        !entity.HasComponent<MeshFilter>() ? 
                            entity.GetComponent<SkinnedMeshRenderer>().sharedMesh :
                            entity.GetComponent<MeshFilter>().mesh,
                        Vector3.zero);
                }

                // StartingVolume is set only while it is still zero or less, so later slices leave
                // it at the first volume measured.
                if (slice.StartingVolume <= 0)
                {
                    slice.StartingVolume = volume;
                }
                slice.Volume.Value = volume;

                if (entity.HasComponent<Rigidbody>())
                {
                    var rigidbody = entity.GetComponent<Rigidbody>();
                    // Mass follows volume and density: a volume of 8000 with density 1 gives
                    // 0.000125 × 8000 = 1.
                    rigidbody.mass = 0.000125f * volume * slice.density;
                }

                EventSystem.Publish(new IngredientVolumeChanged(entity));
            })
            .AddTo(Disposer);
    }

    /// <summary>
    /// Signed volume of the tetrahedron formed by the triangle and the origin; its sign follows the
    /// triangle's winding.
    /// </summary>
    float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        return Vector3.Dot(p1, Vector3.Cross(p2, p3)) / 6.0f;
    }

    float VolumeOfMesh(Mesh mesh)
    {
        return VolumeOfMesh(new SliceMesh(mesh.vertices, mesh.triangles));
    }
    
    /// <summary>
    /// Summing the signed tetrahedra over every triangle gives the enclosed volume of a closed mesh
    /// wherever the origin lies, and Abs drops the sign that the winding direction would give; a
    /// unit cube of 12 triangles sums to 1.
    /// </summary>
    float VolumeOfMesh(SliceMesh mesh)
    {
        float volume = 0;

        var vertices = mesh.Vertices;
        var triangles = mesh.Triangles;
        for (int i = 0; i < mesh.Triangles.Length; i += 3)
        {
            Vector3 p1 = vertices[triangles[i + 0]];
            Vector3 p2 = vertices[triangles[i + 1]];
            Vector3 p3 = vertices[triangles[i + 2]];
            volume += SignedVolumeOfTriangle(p1, p2, p3);
        }
        return Mathf.Abs(volume);
    }
    
    float GetVolumeOfMesh(Transform target, Mesh mesh, Vector3 scale)
    {
        return GetVolumeOfMesh(target, new SliceMesh(mesh.vertices, mesh.triangles), scale);
    }
    
    /// <summary>
    /// Volume scales by the product of the axis scales and then by 1000000, so a unit-cube mesh at
    /// scale 0.1 on every axis gives 1 × 0.001 × 1000000 = 1000; a zero scale argument means
    /// target.localScale is used instead.
    /// </summary>
    float GetVolumeOfMesh(Transform target, SliceMesh mesh, Vector3 scale)
    {
        if (scale == Vector3.zero)
        {
            scale = target.localScale;
        }
        
        var volume = VolumeOfMesh(mesh) * scale.x * scale.y * scale.z * 1000000f;

        return volume;
    }
}
