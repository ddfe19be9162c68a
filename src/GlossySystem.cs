/*
 * Keeps the _Smoothness value of each entity's mesh material in step with its GlossyComponent.
 * Initialize creates the entity group and must run before OnEnable, which subscribes to entities
 * joining that group. For each such entity, its glossy stream is merged with drag, undo and
 * recover events that carry the current Glossy again, and every value is clamped and written to
 * the material. Each subscription is disposed with either the system or the component.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

public class GlossySystem : SystemBehaviour
{

    IGroup GlossyEntities;

    public GlossySystem() { }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // Only entities that have both a GlossyComponent and a MeshRenderer join this group.
        this.GlossyEntities = CreateGroup(typeof(GlossyComponent), typeof(MeshRenderer));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // The ID is looked up once and captured by every subscription below.
        int smoothnessID = Shader.PropertyToID("_Smoothness");

        this.GlossyEntities.OnAdd().Subscribe(entity =>
        {
            var glossy = entity.GetComponent<GlossyComponent>();
            var renderer = entity.GetComponent<MeshRenderer>();

            // The property is checked only when the entity joins; if it is missing, that entity's
            // values are never applied.
            if (renderer.sharedMaterial.HasProperty(smoothnessID))
            {
                // DistinctUntilChanged filters only the glossy stream, so the event streams still
                // rewrite the value: glossy 0.3 then 0.3 writes once, but a matching
                // UndoIngredientEvent writes Glossy again.
                glossy.glossy
                    .DistinctUntilChanged()
                    .Merge(EventSystem.OnEvent<DragOutsideStartNonInstantiate>().Where(x => x.Entity.HasComponent<GlossyComponent>() && x.Entity.GetComponent<GlossyComponent>() == glossy).Select(x => x.Entity.GetComponent<GlossyComponent>().Glossy))
                    .Merge(EventSystem.OnEvent<DragOutsideStart>().Where(x => x.Entity.HasComponent<GlossyComponent>() && x.Entity.GetComponent<GlossyComponent>() == glossy).Select(x => x.Entity.GetComponent<GlossyComponent>().Glossy))
                    .Merge(EventSystem.OnEvent<UndoPizzaIngredient>().Where(x => x.Entity.HasComponent<GlossyComponent>() && x.Entity.GetComponent<GlossyComponent>() == glossy).Select(x => x.Entity.GetComponent<GlossyComponent>().Glossy))
                    .Merge(EventSystem.OnEvent<UndoIngredientEvent>().Where(x => x.Entity.HasComponent<GlossyComponent>() && x.Entity.GetComponent<GlossyComponent>() == glossy).Select(x => x.Entity.GetComponent<GlossyComponent>().Glossy))
                    .Merge(EventSystem.OnEvent<RecoverIngredientEvent>().Where(x => x.Entity.HasComponent<GlossyComponent>() && x.Entity.GetComponent<GlossyComponent>() == glossy).Select(x => x.Entity.GetComponent<GlossyComponent>().Glossy))
                    .Subscribe(value =>
                    {
                        // sharedMaterial is the asset shared by every renderer using it, so
                        // setting it here also sets it for every other entity with this
                        // material.
                        var material = renderer.sharedMaterial;
                        var oldValue = material.GetFloat(smoothnessID);
                        // Smoothness follows the incoming value, so after reaching 0.8 an
                        // incoming 0.5 sets 0.5, and an incoming 1.4 is clamped to 1.
                        var newValue = Mathf.Clamp01(value);
                        material.SetFloat(smoothnessID, newValue);
                    }).AddTo(Disposer).AddTo(glossy.Disposer);
            }
        }).AddTo(Disposer);
    }

}
