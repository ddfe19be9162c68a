/*
 * Tints heat-affected meshes by tracking one overlay color per entity. When an entity with heat,
 * color, renderer and mesh filter components joins the group, its mesh gets clear vertex colors if
 * it has none. Each of five heat percentages then nudges the overlay toward its matching cooked
 * color. The overlay is written to the renderer's shared material whenever it changes or one of
 * four drag, undo or recover events names that entity. Subscriptions are tied to both the system's
 * and the component's disposer, so disposing either one ends them.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using System;

public class ColorSystem : SystemBehaviour
{
	IGroup ColorEntities;

	public ColorSystem() { }
	
	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		
		// Only entities holding all four of these components reach the OnAdd handler, so the
		// GetComponent calls below can rely on each being present.
		ColorEntities = CreateGroup(typeof(HeatableComponent), typeof(ColorComponent), typeof(MeshRenderer), typeof(MeshFilter));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		ColorEntities.OnAdd().Subscribe(entity =>
		{
			ColorComponent colorComponent = entity.GetComponent<ColorComponent>();
			HeatableComponent heatableComponent = entity.GetComponent<HeatableComponent>();

			MeshRenderer renderer = entity.GetComponent<MeshRenderer>();
			MeshFilter meshFilter = entity.GetComponent<MeshFilter>();

			int overlayID = Shader.PropertyToID("_Overlay");

			// Fills one Color.clear per vertex only when the mesh has no vertex colors, leaving
			// existing colors untouched.
			if (meshFilter.mesh.colors == null || meshFilter.mesh.colors.Length == 0)
			{
				Color[] colors = new Color[meshFilter.mesh.vertices.Length];
				for(int i = 0; i < colors.Length; ++i)
				{
					colors[i] = Color.clear;
				}
				meshFilter.mesh.colors = colors;
			}

			// Each update moves only part of the way. With deltaTime 0.016 the Lerp factor is
			// 0.16, so at percent 0.5 the overlay shifts 0.08 of the gap toward
			// BoiledOverlayColor, and Color.Lerp clamps the factor at 1. The step runs only when
			// the percent value changes.
			heatableComponent.BoiledPercent.DistinctUntilChanged().Subscribe(percent =>
			{
				Color overlay = colorComponent.OverlayColor.Value;
				overlay = Color.Lerp(overlay, overlay * (1 - percent) + colorComponent.BoiledOverlayColor * percent, Time.deltaTime * 10f);
				colorComponent.OverlayColor.Value = overlay;
			}).AddTo(Disposer).AddTo(colorComponent.Disposer);

			heatableComponent.SteamedPercent.DistinctUntilChanged().Subscribe(percent =>
			{
				Color overlay = colorComponent.OverlayColor.Value;
				overlay = Color.Lerp(overlay, overlay * (1 - percent) + colorComponent.SteamedOverlayColor * percent, Time.deltaTime * 10f);
				colorComponent.OverlayColor.Value = overlay;
			}).AddTo(Disposer).AddTo(colorComponent.Disposer);

			heatableComponent.GrilledPercent.DistinctUntilChanged().Subscribe(percent =>
			{
				Color overlay = colorComponent.OverlayColor.Value;
				overlay = Color.Lerp(overlay, overlay * (1 - percent) + colorComponent.GrilledOverlayColor * percent, Time.deltaTime * 10f);
				colorComponent.OverlayColor.Value = overlay;
			}).AddTo(Disposer).AddTo(colorComponent.Disposer);

			heatableComponent.FriedPercent.DistinctUntilChanged().Subscribe(percent =>
			{
				Color overlay = colorComponent.OverlayColor.Value;
				overlay = Color.Lerp(overlay, overlay * (1 - percent) + colorComponent.FriedOverlayColor * percent, Time.deltaTime * 10f);
				colorComponent.OverlayColor.Value = overlay;
			}).AddTo(Disposer).AddTo(colorComponent.Disposer);

			heatableComponent.BurntPercent.DistinctUntilChanged().Subscribe(percent =>
			{
				Color overlay = colorComponent.OverlayColor.Value;
				overlay = Color.Lerp(overlay, overlay * (1 - percent) + colorComponent.BurntOverlayColor * percent, Time.deltaTime * 10f);
				colorComponent.OverlayColor.Value = overlay;
			}).AddTo(Disposer).AddTo(colorComponent.Disposer);

			// Without an _Overlay property on the material nothing is written, though OverlayColor
			// still updates from the heat subscriptions.
			if (renderer.sharedMaterial.HasProperty(overlayID))
			{
				// The events re-emit the current overlay, which DistinctUntilChanged alone would
				// hold back. The Where filters keep only events whose entity carries this same
				// ColorComponent instance.
				colorComponent.OverlayColor.DistinctUntilChanged()
				.Merge(EventSystem.OnEvent<DragOutsideStart>().Where(x => x.Entity.HasComponent<ColorComponent>() && x.Entity.GetComponent<ColorComponent>() == colorComponent).Select(x => x.Entity.GetComponent<ColorComponent>().OverlayColor.Value))
				.Merge(EventSystem.OnEvent<DragOutsideStartNonInstantiate>().Where(x => x.Entity.HasComponent<ColorComponent>() && x.Entity.GetComponent<ColorComponent>() == colorComponent).Select(x => x.Entity.GetComponent<ColorComponent>().OverlayColor.Value))
				.Merge(EventSystem.OnEvent<UndoPizzaIngredient>().Where(x => x.Entity.HasComponent<ColorComponent>() && x.Entity.GetComponent<ColorComponent>() == colorComponent).Select(x => x.Entity.GetComponent<ColorComponent>().OverlayColor.Value))
				.Merge(EventSystem.OnEvent<RecoverIngredientEvent>().Where(x => x.Entity.HasComponent<ColorComponent>() && x.Entity.GetComponent<ColorComponent>() == colorComponent).Select(x => x.Entity.GetComponent<ColorComponent>().OverlayColor.Value))
				.Subscribe(overlay =>
				{
					// Writing to sharedMaterial changes the material seen by every renderer
					// sharing it, so the most recent write from any entity wins.
					Material material = renderer.sharedMaterial;
					material.SetColor(overlayID, overlay);
				}).AddTo(Disposer).AddTo(colorComponent.Disposer);
			}
		}).AddTo(Disposer);
	}
}
