/*
 * Switches groups of renderers and UI graphics between normal and desaturated looks. For each
 * entity with DesaturatedShaderComponent, the system can gather its renderers automatically. It
 * gives each distinct shared material its own copy, so swapping shaders does not affect other
 * objects using the original. It then follows DesaturationLevel: a level of 0 or below uses the
 * default shader and DefaultUIMaterial, and any higher level uses the desaturated ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class DesaturatedShaderSystem : SystemBehaviour
{
    IGroup DesaturatedEntities;

    public Material DefaultUIMaterial;
    public Material DesaturatedUIMaterial;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        DesaturatedEntities = CreateGroup(typeof(DesaturatedShaderComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        DesaturatedEntities.OnAdd().Subscribe(entity => {
            var desaturationComponent = entity.GetComponent<DesaturatedShaderComponent>();

            // The list is cleared first so it is rebuilt rather than added to; inactive children
            // are included.
            if (desaturationComponent.AutoAddRenderers) {
                desaturationComponent.Renderers.Clear();
                desaturationComponent.Renderers.AddRange(desaturationComponent.GetComponentsInChildren<MeshRenderer>(true).Select(r => r as Renderer));
                desaturationComponent.Renderers.AddRange(desaturationComponent.GetComponentsInChildren<SpriteRenderer>(true).Select(r => r as Renderer));
            }

            // Scoped to one entity: three renderers sharing material A end up sharing a single
            // copy of A.
            var cache = new Dictionary<Material, Material>();

            foreach (var renderer in desaturationComponent.Renderers) {
                if (renderer == null) continue;
                if (renderer.sharedMaterial == null) continue;

                if (!cache.ContainsKey(renderer.sharedMaterial)) {
                    var material = new Material(renderer.sharedMaterial);
                    cache.Add(renderer.sharedMaterial, material);
                }

                renderer.sharedMaterial = cache[renderer.sharedMaterial];
            }

            // UI graphics start on the default material before the first level is applied.
            desaturationComponent.Graphics.ForEachRun(g => g.material = DefaultUIMaterial);

            // StartWith applies the current level as soon as the subscription is made.
            desaturationComponent.DesaturationLevel.DistinctUntilChanged().StartWith(desaturationComponent.DesaturationLevel.Value).Subscribe(desaturationLevel => {
                // A level of 0 or -1 picks the default shader, while 0.3 picks the desaturated
                // one.
                var shader = desaturationLevel <= 0f ? desaturationComponent.DefaultShader : desaturationComponent.DesaturatedShader;

                foreach (var renderer in desaturationComponent.Renderers) {
                    if (renderer == null) continue;
                    if (renderer.sharedMaterial == null) continue;

                    renderer.sharedMaterial.shader = shader;

                    renderer.enabled = false;
                    renderer.enabled = true;
                }

                var material = desaturationLevel <= 0f ? DefaultUIMaterial : DesaturatedUIMaterial;
                desaturationComponent.Graphics.ForEachRun(g => g.material = material);
            }).AddTo(Disposer).AddTo(desaturationComponent.Disposer);
        }).AddTo(Disposer);
    }
}
