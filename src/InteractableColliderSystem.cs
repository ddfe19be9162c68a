/*
 * The system keeps the colliders under each interactable entity's touch areas enabled only while
 * the entity is interactable. When an entity joins the group, the colliders are gathered once and
 * cached by entity. A subscription to IsInteractable then writes the current flag to every cached
 * collider. The cache entry is dropped when the entity leaves the group, and the whole cache is
 * emptied on disable.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using ModestTree;

public class InteractableColliderSystem : SystemBehaviour
{
	private IGroup Interactables;
	private Dictionary<IEntity, List<Collider>> InteractiveColliders = new Dictionary<IEntity, List<Collider>>();

	public InteractableColliderSystem()
	{

	}

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		Interactables = CreateGroup(typeof(InteractableComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		Interactables
		.OnAdd()
		.Subscribe(entity =>
		{
			var interactable = entity.GetComponent<InteractableComponent>();

			var interactiveColliders = new List<Collider>();

			foreach (var touchArea in interactable.TouchAreas)
			{
				// Null touch-area slots are skipped rather than failing the lookup.
				if(touchArea == null)
				{
					continue;
				}

				// Passing true includes colliders on inactive children, so they are switched too.
				var colliders = touchArea.GetComponentsInChildren<Collider>(true);

				interactiveColliders.AddRange(colliders);
			}

			// Dictionary.Add throws if the same entity is added twice without being removed first.
			InteractiveColliders.Add(entity, interactiveColliders);

			interactable.IsInteractable
			.DistinctUntilChanged()
			.StartWith(interactable.IsInteractable.Value)
			.Subscribe(isInteractable =>
			{
				foreach (var collider in InteractiveColliders[entity])
				{
					// Colliders destroyed since they were cached count as null in Unity and are
					// skipped.
					if(collider == null)
					{
						continue;
					}

					collider.enabled = isInteractable;
				}
			}).AddTo(Disposer).AddTo(interactable.Disposer);
		}).AddTo(Disposer);

		Interactables
		.OnRemove()
		.Subscribe(entity =>
		{
			InteractiveColliders.Remove(entity);
		}).AddTo(Disposer);
	}

	public override void OnDisable()
	{
		base.OnDisable();

		InteractiveColliders.Clear();
	}
}
