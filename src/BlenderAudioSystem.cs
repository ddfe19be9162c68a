/*
 * Turns blender entity state and blender events into AudioEvent publications and a Fabric speed
 * parameter. Initialize creates the blender and absorber groups that OnEnable subscribes to.
 * OnEnable keeps shared local state: the selected blade code, the blade code whose loop is
 * playing, the last speed and the blender's current capacity. Entity subscriptions write this
 * state, and the speed, absorb and event handlers read it. Timers for delayed lid and splash
 * sounds are added to the system's Disposer.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;
using Fabric;
using System;
using UniRx;
using UniRx.Triggers;
using Zenject;
using System.Collections.Generic;

public class BlenderAudioSystem : SystemBehaviour
{
	/// <summary>
	/// Entities holding a BlenderComponent; their speed and capacity feed the shared locals in
	/// OnEnable.
	/// </summary>
	private IGroup blenderComponents;
	/// <summary>
	/// Entities with an AbsorbComponent; OnEnable reacts only to those whose Type is Blender.
	/// </summary>
	private IGroup blenderAbsorbers;

	/// <summary>
	/// Seconds to wait after the lid closes before its close sound plays.
	/// </summary>
	public float LidCloseDelay;
	/// <summary>
	/// Seconds after an overflow before the wet and impact splash sounds play.
	/// </summary>
	public float SplashWetDelay;
	public float SplashImpactDelay;

	EventManager FabricManager
	{
		get { return EventManager.Instance; }
	}

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		blenderComponents = CreateGroup(typeof(BlenderComponent));
		blenderAbsorbers = CreateGroup(typeof(AbsorbComponent));
	}
	public override void OnEnable()
	{
		base.OnEnable();

		// Blade sound suffixes, indexed by mixer tool; unrecognised tools fall back to the first.
		var bladeTypes = new List<string> () { "01", "02", "03" };
		var currentBladeType = string.Empty;
		var previousBlenderSpeed = 0.0f;
		// Blade code whose loop was last started, kept apart from currentBladeType so the stop
		// targets the loop actually playing even if the tool changed in between.
		var playingBladeType = string.Empty;

		var blenderSpeed = new FloatReactiveProperty (0.0f);
		var processedIngredientsAmount = 0.0f;

		blenderComponents.OnAdd().Subscribe(bc =>
			{
				var blender = bc.GetComponent<BlenderComponent>();

				blender.Speed.DistinctUntilChanged().Subscribe (s =>
					{
						// Every blender writes the same property, so the latest speed change from
						// any blender drives the blade sound.
						blenderSpeed.Value = s;
					}).AddTo(Disposer).AddTo(blender.Disposer);

				blender.CurrentCapacity.DistinctUntilChanged().Subscribe (cc => 
					{
						processedIngredientsAmount = cc;
					}).AddTo(Disposer).AddTo(blender.Disposer);
			}).AddTo(Disposer);

		EventSystem.OnEvent<BlenderToolChanged>()
			.Subscribe (btc => 
				{
					if(btc.BladeType == "BlenderMixerA")
					{
						currentBladeType = bladeTypes[0];
					}
					else if(btc.BladeType == "BlenderMixerB")
					{
						currentBladeType = bladeTypes[1];
					}
					else if(btc.BladeType == "BlenderMixerC")
					{
						currentBladeType = bladeTypes[2];
					}
					else
					{
						// Default to the "first" blade type
						currentBladeType = bladeTypes[0];
					}

					EventSystem.Publish(new AudioEvent()
						{
							EventName = "blender/mount",
							Options = new AudioOptions
							{
								PlayType = PlayType.Play
							}
						});
				}).AddTo(Disposer);

		// Skip(1) ignores the first lid event, so that one makes no sound.
		EventSystem.OnEvent<BlenderLidChangedEvent>().Skip(1).Subscribe (l =>
			{
				if(l.LidOn)
				{
					Observable.Timer(TimeSpan.FromSeconds(LidCloseDelay)).TakeWhile(_ => l.LidOn).Subscribe(_ => 
						{
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "blender/lid/close",
									Options = new AudioOptions
									{
										PlayType = PlayType.Play
									}
								});
						}).AddTo(Disposer);
				}
				else
				{
					EventSystem.Publish(new AudioEvent()
						{
							EventName = "blender/lid/open",
							Options = new AudioOptions
							{
								PlayType = PlayType.Play
							}
						});
				}
			}).AddTo(Disposer);

		blenderSpeed.DistinctUntilChanged().Subscribe(s => 
			{
				// Only transitions to or from zero start or stop the loop: 0 to 0.4 with mixer B
				// plays blender/blade/02, and a later 0.4 to 0 stops blender/blade/02 even if
				// mixer A was chosen in between. Changes between nonzero speeds only update the
				// parameter.
				if(Mathf.Approximately(previousBlenderSpeed, 0.0f) && !Mathf.Approximately(s, 0.0f))
				{
					playingBladeType = currentBladeType;
					EventSystem.Publish(new AudioEvent()
						{
							EventName = "blender/blade/" + currentBladeType,
							Options = new AudioOptions
							{
								PlayType = PlayType.Play
							}
						});
				}
				else if(!Mathf.Approximately(previousBlenderSpeed, 0.0f) && Mathf.Approximately(s, 0.0f))
				{
					EventSystem.Publish(new AudioEvent()
						{
							EventName = "blender/blade/" + playingBladeType,
							Options = new AudioOptions
							{
								PlayType = PlayType.Stop
							}
						});
				}

				FabricManager.SetParameter("blender/parameter", "blenderAudio", 
					s, null);

				previousBlenderSpeed = s;
			}).AddTo(Disposer);

		blenderAbsorbers.OnAdd().Where(ba => ba.GetComponent<AbsorbComponent>().Type == AbsorbType.Blender).Subscribe (ba => 
			{
				var absorb = ba.GetComponent<AbsorbComponent>();
				// DelayFrame(1) makes the check read processedIngredientsAmount one frame after
				// the item arrives; a positive amount picks the wet sound, otherwise dry.
				absorb.Items.ObserveAdd().DelayFrame(1).Subscribe(a =>
					{
						if(processedIngredientsAmount > 0.0f)
						{
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "blender/propIn/wet",
									Options = new AudioOptions
									{
										PlayType = PlayType.Play
									}
								});
						}
						else
						{
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "blender/propIn/dry",
									Options = new AudioOptions
									{
										PlayType = PlayType.Play
									}
								});
						}
					}).AddTo(Disposer).AddTo(absorb.Disposer);
			}).AddTo(Disposer);

		// Overflow events within one second of the last accepted one are dropped; each accepted
		// one plays the splash-out sound at once and schedules the wet and impact sounds after
		// their delays.
		EventSystem.OnEvent<BlenderOverflowEvent>().ThrottleFirst(TimeSpan.FromSeconds(1.0f)).Subscribe (boe =>
		{
			EventSystem.Publish(new AudioEvent()
				{
					EventName = "blender/splash/out",
					Options = new AudioOptions
					{
						PlayType = PlayType.Play
					}
				});

			Observable.Timer(TimeSpan.FromSeconds(SplashWetDelay)).Subscribe(a =>
				{
					EventSystem.Publish(new AudioEvent()
						{
							EventName = "blender/splash/wet",
							Options = new AudioOptions
							{
								PlayType = PlayType.Play
							}
						});
				}).AddTo(Disposer);

			Observable.Timer(TimeSpan.FromSeconds(SplashImpactDelay)).Subscribe(a =>
				{
					EventSystem.Publish(new AudioEvent()
						{
							EventName = "blender/splash/impact",
							Options = new AudioOptions
							{
								PlayType = PlayType.Play
							}
						});
				}).AddTo(Disposer);
		}).AddTo(Disposer);
	}
}
