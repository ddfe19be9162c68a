/*
 * Drives door entities from two inputs: clicks on a door's touch areas and state changes of
 * character entities. Clicks toggle the door's IsOpen value, with a cooldown, and cannot close the
 * door while any character is entering or leaving. One subscription on IsOpen mirrors it to the
 * Animator, clears IsKnocked on close and publishes DoorOpenedEvent on open. Per-door character
 * subscriptions close the door when a character starts ordering or when the last leaver turns to
 * patrolling, and open it when every relevant character is leaving. All subscriptions end with the
 * system's or the door view's disposer, and character ones also with the character's.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
public class DoorSystem : AlphaECS.Unity.SystemBehaviour
{
	/// <summary>
	/// Minimum seconds between two accepted clicks on one door, e.g. a click accepted at 5.0 lets
	/// the next one through at 6.083 or later.
	/// </summary>
	private const float Interval = 1.083f;
	private AlphaECS.IGroup Doors;
	private AlphaECS.IGroup Characters;
	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		this.Doors = base.CreateGroup(new Type[]
		{
			typeof(AlphaECS.Unity.ViewComponent), 
			typeof(UnityEngine.Animator), 
			typeof(InteractableComponent), 
			typeof(DoorComponent)
		});
		this.Characters = base.CreateGroup(new Type[]
		{
			typeof(CharacterComponent)
		});
	}
	public override void OnEnable()
	{
		base.OnEnable();
		this.Doors.OnAdd().Subscribe(delegate(AlphaECS.IEntity entity)
		{
			AlphaECS.Unity.ViewComponent view = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
			UnityEngine.Animator animator = entity.GetComponent<UnityEngine.Animator>();
			InteractableComponent interactable = entity.GetComponent<InteractableComponent>();
			DoorComponent door = entity.GetComponent<DoorComponent>();
			// One click time per door, shared by all its touch areas; negative infinity lets the
			// first click pass at once.
			float clickTime = float.NegativeInfinity;
			foreach (UnityEngine.Transform touchArea in interactable.TouchAreas)
			{
				// Null entries in TouchAreas are skipped instead of subscribed.
				if (!(touchArea == null))
				{
					touchArea.OnPointerClickAsObservable().Where(delegate(PointerEventData _)
					{
						return interactable.IsInteractable.Value && UnityEngine.Time.time >= clickTime + Interval;
					}).Subscribe(delegate(PointerEventData _)
					{
						bool willOpen = !door.IsOpen.Value;
						// Only closing is blocked, while any character is Entering or Leaving; a
						// refused click returns before clickTime is set, so it starts no cooldown.
						if (!willOpen && (from ce in this.Characters.Entities.Select((AlphaECS.IEntity ce) => ce.GetComponent<CharacterComponent>())
						where ce.State.Value == CharacterState.Entering || ce.State.Value == CharacterState.Leaving
						select ce).Any<CharacterComponent>())
						{
							return;
						}
						door.IsOpen.Value = willOpen;
						clickTime = UnityEngine.Time.time;
					}).AddTo(base.Disposer).AddTo(view.Disposer);
				}
			}
			// DistinctUntilChanged keeps repeated writes of the same value from replaying the
			// animation or publishing the event again.
			door.IsOpen.DistinctUntilChanged<bool>().Subscribe(delegate(bool isOpen)
			{
				animator.SetBool(AnimatorParameters.IsOpen, isOpen);
				if (!isOpen)
				{
					door.IsKnocked = false;
				}
				if (door.IsOpen.Value)
				{
					base.EventSystem.Publish<DoorOpenedEvent>(new DoorOpenedEvent());
				}
			}).AddTo(base.Disposer).AddTo(view.Disposer);
			// Each door subscribes to character additions on its own, so with several doors a
			// character's state changes drive every door.
			this.Characters.OnAdd().Subscribe(delegate(AlphaECS.IEntity characterEntity)
			{
				CharacterComponent characterComponent = characterEntity.GetComponent<CharacterComponent>();
				// Pairwise drops the first distinct state, so a character's starting state never
				// acts; only transitions into Leaving, Ordering or Patrolling get through.
				characterComponent.State.DistinctUntilChanged<CharacterState>().Pairwise<CharacterState>().Where(delegate(UniRx.Pair<CharacterState> p)
				{
					return p.Current == CharacterState.Leaving || p.Current == CharacterState.Ordering || p.Current == CharacterState.Patrolling;
				}).Subscribe(delegate(UniRx.Pair<CharacterState> p)
				{
					if (p.Current == CharacterState.Ordering)
					{
						door.IsOpen.Value = false;
					}
					else
					{
						if (p.Current == CharacterState.Leaving)
						{
							// Patrolling and Entering characters are ignored; every other one must
							// be Leaving, e.g. {Leaving, Patrolling, Entering} opens the door,
							// while {Leaving, Ordering} leaves it unchanged.
							bool allOthersLeaving = (from c in this.Characters.Entities.Select((AlphaECS.IEntity c) => c.GetComponent<CharacterComponent>())
							where c.State.Value != CharacterState.Patrolling && c.State.Value != CharacterState.Entering
							select c).All((CharacterComponent c) => c.State.Value == CharacterState.Leaving);
							if (allOthersLeaving)
							{
								door.IsOpen.Value = true;
								// Returning skips the patrolling check below, which could not
								// match a Leaving state anyway.
								return;
							}
						}
						// Closes only on a direct Leaving to Patrolling step, and only once every
						// character is patrolling.
						if (p.Current == CharacterState.Patrolling && p.Previous == CharacterState.Leaving && (from c in this.Characters.Entities.Select((AlphaECS.IEntity c) => c.GetComponent<CharacterComponent>())
						select c).All((CharacterComponent c) => c.State.Value == CharacterState.Patrolling))
						{
							door.IsOpen.Value = false;
						}
					}
				}).AddTo(base.Disposer).AddTo(view.Disposer).AddTo(characterComponent.Disposer);
			}).AddTo(base.Disposer).AddTo(view.Disposer);
		}).AddTo(base.Disposer);
	}
}
