/*
 * Drives whether each food-menu entity can be interacted with, based on that entity's animator
 * state. When an entity with all five listed components joins the group, the system subscribes to
 * animator state events filtered to that entity's own Animator. While the opening state updates,
 * interaction is turned off. While the idle-closed state updates, interaction is turned on only if
 * at least one customer is seated and every bucket is inactive. Each subscription is added to both
 * the system's disposer and the view's disposer.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class FoodMenuSystem : SystemBehaviour
{
	[Inject] public DishEntities DishEntities { get; set; }
	[Inject] public SeatedCustomers SeatedCustomers { get; set; }

	private IGroup characters = null;
	private IGroup buckets = null;
	private IGroup foodMenus = null;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		characters = CreateGroup(typeof(CharacterComponent));
		buckets = CreateGroup(typeof(BucketComponent));
		foodMenus = CreateGroup(typeof(FoodOrderComponent), typeof(InteractableComponent), typeof(StageToggle), typeof(Animator), typeof(ViewComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		foodMenus.OnAdd().Subscribe(entity =>
		{
			var viewComponent = entity.GetComponent<ViewComponent>();
			var foodOrderComponent = entity.GetComponent<FoodOrderComponent>();
			var stageToggle = entity.GetComponent<StageToggle>();
			var interactable = entity.GetComponent<InteractableComponent>();
			var animator = entity.GetComponent<Animator>();

			var colliders = interactable.TouchAreas.Where(t => t != null).Select(t => t.GetComponent<Collider>()).Where(c => c != null && c.isTrigger);

			EventSystem.OnEvent<AnimatorStateEvent>()
				.Where(evt => evt.Animator == animator && evt.State == AnimatorState.Update && evt.PathHash == FoodMenuHashes.Opening)
				.ObserveOnMainThread()
				.Subscribe(_ =>
				{
					interactable.IsInteractable.Value = false;
				}).AddTo(Disposer).AddTo(viewComponent.Disposer);

			EventSystem.OnEvent<AnimatorStateEvent>()
				.Where(evt => evt.Animator == animator && evt.State == AnimatorState.Update && evt.PathHash == FoodMenuHashes.IdleClosed)
				.ObserveOnMainThread()
				.Subscribe(_ =>
				{
					// All() on an empty bucket group returns true, so when there are no buckets
					// only the seated-customer count decides.
					if (SeatedCustomers.Entities.Count > 0 && buckets.Entities.Select(e => e.GetComponent<BucketComponent>()).All(b => b.IsActive.Value == false))
						interactable.IsInteractable.Value = true;
					else interactable.IsInteractable.Value = false;
				}).AddTo(Disposer).AddTo(viewComponent.Disposer);
		}).AddTo(Disposer);
	}
}
