/*
 * The system keeps the Images under each interactable entity's touch areas from catching UI
 * raycasts unless the entity is interactable. The Images, including those on inactive children,
 * are gathered when the entity joins the group and cached by entity. Each change of IsInteractable
 * is written to their raycastTarget. Cache entries are removed when an entity leaves, and the
 * cache is cleared on disable.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using ModestTree;

public class InteractableUISystem : SystemBehaviour
{
	private IGroup Interactables;
	private Dictionary<IEntity, List<Image>> InteractiveImages = new Dictionary<IEntity, List<Image>>();

	public InteractableUISystem()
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

			var interactiveImages = new List<Image>();

			foreach (var touchArea in interactable.TouchAreas)
			{
				if(touchArea == null)
				{
					continue;
				}

				var images = touchArea.GetComponentsInChildren<Image>(true);

				interactiveImages.AddRange(images);
			}

			// The cache is read inside the subscription below, so it must be filled first.
			InteractiveImages.Add(entity, interactiveImages);

			interactable.IsInteractable
			.DistinctUntilChanged()
			.Subscribe(isInteractable =>
			{
				foreach (var image in InteractiveImages[entity])
				{
					// Images destroyed since caching are skipped.
					if(image == null)
					{
						continue;
					}

					// With raycastTarget off, the Image no longer catches clicks or touches.
					image.raycastTarget = isInteractable;
				}
			}).AddTo(Disposer).AddTo(interactable.Disposer);
		}).AddTo(Disposer);

		Interactables
		.OnRemove()
		.Subscribe(entity =>
		{
			InteractiveImages.Remove(entity);
		}).AddTo(Disposer);
	}

	public override void OnDisable()
	{
		base.OnDisable();

		InteractiveImages.Clear();
	}
}
