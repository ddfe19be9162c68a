/*
 * Paints every vertex of an entity's mesh with one color and repaints whenever that color changes.
 * Entities already in the group are handled first through StartWith, then each entity added later.
 */
using System;
using UniRx;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using AlphaECS;
using AlphaECS.Unity;

public class VertexColorSystem : SystemBehaviour
{
    IGroup VertexColorEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        VertexColorEntities = CreateGroup(typeof(VertexColorComponent), typeof(ViewComponent), typeof(MeshFilter));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        VertexColorEntities.Entities.ObserveAdd().Select(x => x.Value)
            .StartWith(VertexColorEntities.Entities).Subscribe(entity =>
            {
                var vertexColorComponent = entity.GetComponent<VertexColorComponent>();
                var viewComponent = entity.GetComponent<ViewComponent>();
                var meshFilter = entity.GetComponent<MeshFilter>();

                // Repeated equal colors are skipped. The subscription ends when the system's
                // Disposer or the view component's Disposer is disposed.
                vertexColorComponent.color.DistinctUntilChanged().Subscribe(color =>
                {
                    // Builds one list entry per vertex, so the color count passed to SetColors
                    // matches vertexCount; for example, a 24-vertex mesh gets 24 copies.
                    var vertex = new List<Color>();
                    for (int i = 0; i < meshFilter.mesh.vertexCount; ++i)
                    {
                        vertex.Add(color);
                    }
                    meshFilter.mesh.SetColors(vertex);
                }).AddTo(Disposer).AddTo(viewComponent.Disposer);
            }).AddTo(Disposer);
    }
}
