/*
 * Links enabler entities, which publish their preference when clicked, to enablable entities,
 * which play animator states in reply. A click that is not a drag publishes
 * EnablerPreferenceChangedEvent with the enabler's Preference. Each enablable scans its own types
 * against the event's commands, takes the first match, waits a random delay from that command's
 * DelayMinMax and then plays the command's state on each of its animators at the type's layer.
 */
using System;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
public class EnableDisableSystem : AlphaECS.Unity.SystemBehaviour
{
	private AlphaECS.IGroup enablers;
	private AlphaECS.IGroup enablables;
	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		this.enablers = base.CreateGroup(new Type[]
		{
			typeof(EnablerComponent)
		});
		this.enablables = base.CreateGroup(new Type[]
		{
			typeof(EnablableComponent)
		});
	}
	public override void OnEnable()
	{
		base.OnEnable();
		this.enablers.OnAdd().Subscribe(delegate(AlphaECS.IEntity enablerEntity)
		{
			EnablerComponent enabler = enablerEntity.GetComponent<EnablerComponent>();
			enabler.OnPointerClickAsObservable().Where((PointerEventData e) => !e.dragging).Subscribe(delegate(PointerEventData e)
			{
				base.EventSystem.Publish<EnablerPreferenceChangedEvent>(new EnablerPreferenceChangedEvent(enabler.Preference));
			}).AddTo(enabler.Disposer).AddTo(base.Disposer);
		}).AddTo(base.Disposer);
		this.enablables.OnAdd().Subscribe(delegate(AlphaECS.IEntity enablableEntity)
		{
			EnablableComponent enablableComponent = enablableEntity.GetComponent<EnablableComponent>();
			// Adds the entity's own Animator to the list once, without duplicating one already
			// listed.
			if (enablableEntity.HasComponent<UnityEngine.Animator>() && !enablableComponent.Animators.Contains(enablableEntity.GetComponent<UnityEngine.Animator>()))
			{
				enablableComponent.Animators.Add(enablableEntity.GetComponent<UnityEngine.Animator>());
			}
			// Holds the one pending timer per enablable; a new matching event disposes it, so only
			// the latest command plays.
			IDisposable animatorDisposer = null;
			(from _ in base.EventSystem.OnEvent<EnablerPreferenceChangedEvent>()
			where enablableComponent.Preference != null
			select _).Subscribe(delegate(EnablerPreferenceChangedEvent changedPreference)
			{
				foreach (Enablable enablable in enablableComponent.Preference.Types)
				{
					// Events with a null preference value match nothing for any type.
					if (changedPreference.Preference.Value == null)
					{
						continue;
					}
					foreach (EnablableCommand c in changedPreference.Preference.Value.Enablables)
					{
						if (c.Type == enablable.EnablableType)
						{
							if (animatorDisposer != null)
							{
								animatorDisposer.Dispose();
							}
							// The delay is a random float between DelayMinMax.x and DelayMinMax.y,
							// e.g. (0.2, 0.8) waits somewhere from 0.2 to 0.8 seconds.
							animatorDisposer = Observable.Timer(TimeSpan.FromSeconds(UnityEngine.Random.Range(c.DelayMinMax.x, c.DelayMinMax.y))).Subscribe(delegate(long l)
							{
								foreach (UnityEngine.Animator animator in enablableComponent.Animators)
								{
									int stateHash = UnityEngine.Animator.StringToHash(AnimatorCommandData.AsString(c.Command));
									// Animators inactive in the hierarchy, or lacking the state on
									// that layer, are skipped; normalized time 0 restarts the
									// state from its start.
									if (animator.gameObject.activeInHierarchy && animator.HasState(enablable.EnablableLayer, stateHash))
									{
										animator.Play(stateHash, enablable.EnablableLayer, 0f);
									}
								}
							}).AddTo(enablableComponent.Disposer).AddTo(base.Disposer);
							// Stops at the first match, so later types and commands in the same
							// event are ignored.
							return;
						}
					}
				}
			}).AddTo(enablableComponent.Disposer).AddTo(base.Disposer);
		}).AddTo(base.Disposer);
	}
}
