/*
 * Sets the event mask of the first camera's PhysicsRaycaster to match the current navigation
 * stage. Mask entities without a RecipeTagComponent join the general list once, when added;
 * recipe-tagged ones are collected into RecipesEventMasks again on each StageNavigationEvent. A
 * frame after each event, the first recipe mask whose TargetName equals the event's
 * CameraTargetTag is used, else the first matching general mask, else the mask the raycaster had
 * when the camera was added. Groups are created in OnEnable, and subscriptions end with the
 * system's or the camera's disposer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

public class EventMaskSystem : AlphaECS.Unity.SystemBehaviour
{
	private AlphaECS.IGroup Cameras;
	private AlphaECS.IGroup EventMaskEntities;
	private List<EventMaskComponent> GeneralEventMasks = new List<EventMaskComponent>();
	private List<EventMaskComponent> RecipesEventMasks = new List<EventMaskComponent>();
	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
	}
	public override void OnEnable()
	{
		base.OnEnable();
		this.EventMaskEntities = base.CreateGroup(new Type[]
		{
			typeof(EventMaskComponent)
		});
		this.Cameras = base.CreateGroup(new Type[]
		{
			typeof(PhysicsRaycaster),
			typeof(CameraComponent)
		});
		// First() keeps only the first camera entity added; later cameras get no masks.
		this.Cameras.OnAdd().First<AlphaECS.IEntity>().Subscribe(delegate(AlphaECS.IEntity cameraEntity)
		{
			CameraComponent camera = cameraEntity.GetComponent<CameraComponent>();
			PhysicsRaycaster physicsRaycaster = cameraEntity.GetComponent<PhysicsRaycaster>();
			LayerMask defaultEventMask = physicsRaycaster.eventMask;
			// Numbers mask entities in the order they are added; the handler of entity 0 clears
			// the recipe list, so the list is rebuilt by the handlers that run after it for the
			// same event.
			int identifier = 0;
			this.EventMaskEntities.OnAdd().Subscribe(delegate(AlphaECS.IEntity entity)
			{
				if (!entity.HasComponent<RecipeTagComponent>())
				{
					this.GeneralEventMasks.Add(entity.GetComponent<EventMaskComponent>());
				}
				int id = identifier;
				identifier++;
				(from e in base.EventSystem.OnEvent<StageNavigationEvent>()
				select e).Subscribe(delegate(StageNavigationEvent e)
				{
					if (id == 0)
					{
						this.RecipesEventMasks.Clear();
					}
					if (entity.HasComponent<RecipeTagComponent>())
					{
						RecipeTagComponent recipeTagComponent = entity.GetComponent<RecipeTagComponent>();
						if (e.RecipeName == recipeTagComponent.RecipeName)
						{
							if (entity.HasComponent<StageTagComponent>())
							{
								StageTagComponent stageTagComponent = entity.GetComponent<StageTagComponent>();
								// Both the event's Step and Stage must be contained in the tag's
								// state for the mask to apply.
								if (stageTagComponent.State.Step.Contains(e.State.Step) && stageTagComponent.State.Stage.Contains(e.State.Stage))
								{
									this.RecipesEventMasks.Add(entity.GetComponent<EventMaskComponent>());
								}
							}
							else
							{
								// A recipe mask without a stage tag applies at every stage of its
								// recipe.
								this.RecipesEventMasks.Add(entity.GetComponent<EventMaskComponent>());
							}
						}
					}
				}).AddTo(base.Disposer).AddTo(camera.Disposer);
				(from e in base.EventSystem.OnEvent<StageNavigationEvent>()
				where this.GeneralEventMasks.Count > 0 || this.RecipesEventMasks.Count > 0
				select e).DelayFrame(1, FrameCountType.Update).Subscribe(delegate(StageNavigationEvent e)
				{
					EventMask[] matchingMasks = (from mask in this.RecipesEventMasks.SelectMany((EventMaskComponent maskComponent) => maskComponent.Masks)
					where mask.TargetName.Equals(e.CameraTargetTag)
					select mask).ToArray<EventMask>();
					if (matchingMasks.Length > 0)
					{
						// The first match wins, in the order masks were added to the list.
						physicsRaycaster.eventMask = matchingMasks[0].LayerMask;
					}
					else
					{
						matchingMasks = (from mask in this.GeneralEventMasks.SelectMany((EventMaskComponent maskComponent) => maskComponent.Masks)
						where mask.TargetName.Equals(e.CameraTargetTag)
						select mask).ToArray<EventMask>();
						if (matchingMasks.Length > 0)
						{
							physicsRaycaster.eventMask = matchingMasks[0].LayerMask;
						}
						else
						{
							// Falls back to the mask captured when the camera was first added.
							physicsRaycaster.eventMask = defaultEventMask;
						}
					}
				}).AddTo(base.Disposer).AddTo(camera.Disposer);
			}).AddTo(base.Disposer).AddTo(camera.Disposer);
		}).AddTo(base.Disposer);
	}
}
