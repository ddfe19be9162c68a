/*
 * Merges meshes that collide with a combine-mesh object into that object's mesh while its stage
 * toggle is on. Each time the toggle turns on, collisions are watched until it turns off. When the
 * colliding object is on a layer in layerMask, every MeshFilter under it is reparented to the
 * first mesh's transform. Its local transform becomes a matrix, each of its submeshes is added,
 * and the object is destroyed. The combined mesh replaces the first filter's mesh, and that
 * renderer gets all renderers' materials in the same order as the submeshes.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;
using System.Linq;
using System;
using System.Collections.Generic;

public class CombineMeshSystem : SystemBehaviour
{
    IGroup CombineMeshEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        CombineMeshEntities = CreateGroup(typeof(CombineMeshComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        CombineMeshEntities.OnAdd().Subscribe(entity =>
        {
            var combineMesh =  entity.GetComponent<CombineMeshComponent>();
            var toggle =  entity.GetComponent<StageToggle>();

            // These lists are allocated once per entity and reused by every collision, which
            // clears them first.
            var meshFilters = new List<MeshFilter>();
            var combine = new List<CombineInstance>();
            var meshRenderers = new List<MeshRenderer>();

            // DistinctUntilChanged plus the filter starts a new collision stream only when the
            // toggle changes to true.
            toggle.isOn.DistinctUntilChanged().Where(b => b == true).Subscribe(_ =>
            {
                // TakeUntil ends the stream when the toggle emits false, and TakeWhile also ends
                // it if a collision arrives while IsOn reads false.
                combineMesh.OnCollisionEnterAsObservable().TakeUntil(toggle.isOn.Where(b => b == false)).TakeWhile(__ => toggle.IsOn).Subscribe(col =>
                {
                    if (combineMesh.layerMask.Contains(col.gameObject.layer))
                    {
                        var mesh = new Mesh();
                        combine.Clear();
                        meshFilters.Clear();
                        meshRenderers.Clear();
                        // The target's own mesh goes in at index 0 and is the base that all other
                        // meshes are merged into.
                        meshFilters.Add(combineMesh.GetComponentInChildren<MeshFilter>());
                        meshFilters.AddRange(col.gameObject.GetComponentsInChildren<MeshFilter>());
                        meshRenderers.AddRange(meshFilters.Select(x => x.GetComponent<MeshRenderer>()));

                        for (var n = 0; n < meshFilters.Count; n++)
                        {
                            // One CombineInstance per submesh keeps every submesh separate,
                            // because CombineMeshes below is called with mergeSubMeshes false.
                            for (var i = 0; i < meshFilters[n].sharedMesh.subMeshCount; i++)
                            {
                                var c = new CombineInstance();
                                c.subMeshIndex = i;
                                c.mesh = meshFilters[n].sharedMesh;
                                if (n == 0)
                                {
                                    // The base mesh stays in its own space, so its matrix is
                                    // identity.
                                    c.transform = Matrix4x4.identity;
                                }
                                else
                                {
                                    var parent = meshFilters.First().transform;
                                    // Reparenting with worldPositionStays true recomputes local
                                    // position, rotation and scale relative to the base, and the
                                    // matrix built from them places this mesh in the base's space.
                                    meshFilters[n].transform.SetParent(parent, true);
                                    c.transform = Matrix4x4.TRS(meshFilters[n].transform.localPosition, meshFilters[n].transform.localRotation, meshFilters[n].transform.localScale);
                                }

                                combine.Add(c);
                            }

                            if (n != 0)
                            {
                                // Destroy is deferred to the end of the frame and does not remove
                                // the shared mesh asset, so the sharedMesh recorded above is still
                                // valid for CombineMeshes.
                                UnityEngine.Object.Destroy(meshFilters[n].gameObject);
                            }
                        }

                        // useMatrices true applies each instance's transform, and mergeSubMeshes
                        // false gives one submesh per instance.
                        mesh.CombineMeshes(combine.ToArray(), false, true);
                        meshFilters.First().mesh = mesh;
                        var materials = new List<Material>();
                        for (var i = 0; i < meshRenderers.Count; i++)
                        {
                            // With one material per submesh on each renderer, a one-submesh base
                            // hit by a two-submesh object gives three submeshes and three
                            // materials in matching order.
                            materials.AddRange(meshRenderers[i].materials);
                        }
                        meshRenderers.First().materials = materials.ToArray();
                    }
                }).AddTo(Disposer).AddTo(combineMesh.Disposer);
            }).AddTo(Disposer).AddTo(toggle.Disposer);
        }).AddTo(Disposer);
    }
}
