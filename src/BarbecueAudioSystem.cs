/*
 * Drives the barbecue station's sounds by turning ECS entity changes, stream updates and game
 * events into AudioEvent publications and Fabric parameter changes. OnEnable builds every
 * subscription. Its local variables for the current tool, current station, heat strength and
 * absorbed item count are shared by all of them, so a heater's intensity change and an absorber's
 * item change both feed one play/stop decision for the grill loop. The audio prefab instance
 * exists only while the camera targets the barbecue. Per-entity subscriptions go to both the
 * system's Disposer and the component's Disposer, so either one ends them.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;
using Zenject;
using Fabric;
using UniRx;
using UniRx.Triggers;
using System;
using UnityEngine.Assertions;

public class BarbecueAudioSystem : SystemBehaviour
{
	[SerializeField]
	GameObject AudioPrefab;

	/// <summary>
	/// Child instance of AudioPrefab; it is non-null only while the camera targets the barbecue.
	/// </summary>
	GameObject AudioInstance;

	/// <summary>
	/// Polled every frame in OnEnable; a rise in its particle count triggers the dripping sound.
	/// </summary>
	public ParticleSystem ParticleSystem;

	[Inject]
	BarbecueHeaters BarbecueHeaters { get; set; }

	[Inject]
	BarbecueAbsorbers BarbecueAbsorbers { get; set; }

	[Inject]
	StreamSystem StreamSystem { get; set; }

	EventManager FabricManager
	{
		get { return EventManager.Instance; }
	}

	public override void OnEnable()
	{
		base.OnEnable ();

		// Tool type shared by every heater and absorber subscription; it names the grill loop
		// event that gets played, stopped and parameterised.
		var currentToolType = BarbecueToolType.None;


		var heatStrength = new FloatReactiveProperty (0.0f);
		var absorbedCount = new IntReactiveProperty (0);
		// True whenever at least one item sits in an absorber; it changes only when absorbedCount
		// crosses between 0 and 1, adding a third trigger to the grill loop check below.
		var isHeatingSomething = absorbedCount.Select (c => c > 0).ToReactiveProperty ();

		// Last station reported by the progression stream; heat updates and item removal sounds
		// are ignored unless it is Barbecue.
		var currentStation = CameraTargetTag.None;
		StreamSystem.ProgressionStream.Subscribe (s => 
			{
				currentStation = s.CameraTargetTag;
			}).AddTo(Disposer);

		StreamSystem.CameraStream.Subscribe (cc =>
			{
				if(cc.CameraTarget.Value.Type == CameraTargetTag.Barbecue)
				{
					// The null check keeps repeated barbecue camera updates from spawning a second
					// instance.
					if(AudioInstance==null)
					{
						AudioInstance = Instantiate(AudioPrefab, transform);
					}
				}
				else
				{
					if(AudioInstance!=null)
					{
						Destroy(AudioInstance);
						AudioInstance = null;
					}
				}
			}).AddTo(Disposer);

		BarbecueHeaters.OnAdd ().Subscribe (hc => 
			{
				// Matching the BarbecueComponent of heater entity
				var bbq = hc.GetComponent<BarbecueComponent>();

				// And the HeaterComponent:
				var heater = hc.GetComponent<HeaterComponent>();

				// The old tool's grill loop is stopped and its fireLevel zeroed before
				// currentToolType is reassigned, so the assignment must stay last or the new
				// tool's loop would be stopped instead.
				bbq.CurrentToolType.DistinctUntilChanged().Subscribe (ctt =>
					{
						// Stop playing the grill of the currently selected tool:
						EventSystem.Publish(new AudioEvent()
							{
								EventName = "grill/ingredientsGrill/" + BarbecueToolUtilities.AsString(currentToolType),
								Options = new AudioOptions
								{
									PlayType = PlayType.Stop
								}
							});

						// Stop playing the fire:
						FabricManager.SetParameter ("grill/ingredientsGrill/" + currentToolType.ToString(), "fireLevel", 
							0f, null);

						// Set it after:
						currentToolType = ctt;
					}).AddTo(Disposer).AddTo(heater.Disposer);

				// And set the respective value for the heat strength (if in the BBQ Station):
				heater.HeatIntensity.DistinctUntilChanged().Where(_ => currentStation == CameraTargetTag.Barbecue).Subscribe (i =>
					{
						// Intensity is divided by the heater's conductivity and truncated to pick
						// a table entry, e.g. intensity 3 with conductivity 1.5 gives index 2.
						var index = (int)(i / heater.HeatConductivity);

						// Update it's value based on heatStrength accordingly
						heatStrength.Value = StaticVariables.HeatAudioIntensities[index];

						// A zero table entry stops the fire loop and any other value plays it;
						// either way, the fire loop and the current tool's loop both get the same
						// fireLevel afterwards.
						if(Mathf.Approximately(heatStrength.Value, 0.0f))
						{
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "grill/fire",
									Options = new AudioOptions
									{
										PlayType = PlayType.Stop
									}
								});
						}
						else
						{
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "grill/fire",
									Options = new AudioOptions
									{
										PlayType = PlayType.Play
									}
								});
						}

						FabricManager.SetParameter ("grill/fire", "fireLevel", 
							heatStrength.Value, null);

						FabricManager.SetParameter ("grill/ingredientsGrill/" + BarbecueToolUtilities.AsString(currentToolType), "fireLevel", 
							heatStrength.Value, null);
					}).AddTo(Disposer).AddTo(heater.Disposer);
			}).AddTo(Disposer);

		BarbecueAbsorbers.OnAdd ().Subscribe (a => 
			{
				var absorb = a.GetComponent<AbsorbComponent>();

				// Item additions and trigger entries are merged and throttled, so one placement
				// that fires both yields a single sound: the first signal passes and the rest of
				// the StaticVariables.TS_0_25 window is dropped.
				Observable.Merge(
					absorb.Items.ObserveAdd().Select(_ => true),
					absorb.OnTriggerEnterAsObservable().Select(_ => true) // Add the MeatGrill Collider
				).ThrottleFirst(StaticVariables.TS_0_25).Subscribe(c => 
					{
						// Choose sound based on the heat of the grill
						if(heatStrength.Value > 0.0f)
						{
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "grill/ingredientsPlacement/Hot/" + BarbecueToolUtilities.AsString(currentToolType),
									Options = new AudioOptions
									{
										PlayType = PlayType.Play
									}
								});
						}
						else
						{
							// Dropping cold packs
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "grill/ingredientsPlacement/Cold/" + BarbecueToolUtilities.AsString(currentToolType),
									Options = new AudioOptions
									{
										PlayType = PlayType.Play
									}
								});
						}
					}).AddTo(Disposer).AddTo(absorb.Disposer);

				absorb.Items.ObserveCountChanged().Subscribe(c =>
					{
						// Writes the shared count that drives the grill loop check below; with
						// several absorbers, the last one to change sets the value.
						absorbedCount.Value = c;
					}).AddTo(Disposer).AddTo(absorb.Disposer);

				// Irrevelant of the heat level, the ingredient removal sound is always the same
				absorb.Items.ObserveRemove().Where(_ => currentStation == CameraTargetTag.Barbecue).Subscribe(_ => 
					{
						EventSystem.Publish(new AudioEvent()
							{
								EventName = "grill/ingredientsOut",
								Options = new AudioOptions
								{
									PlayType = PlayType.Play
								}
							});
					}).AddTo(Disposer).AddTo(absorb.Disposer);
			}).AddTo(Disposer);

		// Re-evaluates the grill loop whenever heat, item count or isHeatingSomething changes: it
		// plays only when heat is positive and items are present, e.g. heat 0.5 with 2 items
		// plays, and dropping to 0 items stops it.
		Observable.Merge (
			heatStrength.DistinctUntilChanged ().Select(_ => true),
			absorbedCount.DistinctUntilChanged ().Select(_ => true),
			isHeatingSomething.DistinctUntilChanged ().Select(_ => true))
		.Subscribe(_ =>
			{
				if(heatStrength.Value > 0.0f && absorbedCount.Value > 0)
				{
					EventSystem.Publish(new AudioEvent()
						{
							EventName = "grill/ingredientsGrill/" + BarbecueToolUtilities.AsString(currentToolType),
							Options = new AudioOptions
							{
								PlayType = PlayType.Play
							}
						});
				}
				else if(heatStrength.Value == 0.0f || absorbedCount.Value == 0 || !isHeatingSomething.Value)
				{
					EventSystem.Publish(new AudioEvent()
						{
							EventName = "grill/ingredientsGrill/" + BarbecueToolUtilities.AsString(currentToolType),
							Options = new AudioOptions
							{
								PlayType = PlayType.Stop // Stop the sound
							}
						});
				}
			}).AddTo(Disposer);

		// When lever starts moving: Play lever up SFX
		EventSystem.OnEvent<BBQLeverMoveStartedEvent>().Subscribe (tce =>
		{
			EventSystem.Publish(new AudioEvent()
				{
					EventName = "grill/leveler",
					Options = new AudioOptions
					{
						PlayType = PlayType.Play
					}
				});
		}).AddTo(Disposer);

		// When lever finished moving: Stop the lever up SFX
		EventSystem.OnEvent<BBQLeverMoveFinishedEvent>().Subscribe (tce =>
			{
				EventSystem.Publish(new AudioEvent()
					{
						EventName = "grill/leveler",
						Options = new AudioOptions
						{
							PlayType = PlayType.Stop
						}
					});
			}).AddTo(Disposer);

		// Tool change
		EventSystem.OnEvent<BBQToolChangedEvent>().Subscribe (tce =>
		{
			EventSystem.Publish(new AudioEvent()
				{
					EventName = "grill/tools/change/" + BarbecueToolUtilities.AsString(tce.ToolType),
					Options = new AudioOptions
					{
						PlayType = PlayType.Play
					}
				});
		}).AddTo(Disposer);

		// ThrottleFirst lets the first rotate event through and drops the rest for the
		// StaticVariables.TS_0_5 window, so continuous rotation replays the roll sound at most
		// once per window.
		EventSystem.OnEvent<BBQSkewerRotateEvent>().ThrottleFirst(StaticVariables.TS_0_5).Subscribe (tce =>
		{
			EventSystem.Publish(new AudioEvent()
				{
					EventName = "grill/skewerRoll",
					Options = new AudioOptions
					{
						PlayType = PlayType.Play
					}
				});
		}).AddTo(Disposer);

		// Throttle emits only after rotate events pause for the StaticVariables.TS_0_05 span, so
		// the roll sound stops once rotation ends.
		EventSystem.OnEvent<BBQSkewerRotateEvent>().Throttle(StaticVariables.TS_0_05).Subscribe (tce =>
			{
				EventSystem.Publish(new AudioEvent()
					{
						EventName = "grill/skewerRoll",
						Options = new AudioOptions
						{
							PlayType = PlayType.Stop
						}
					});
			}).AddTo(Disposer);

		// Particle count seen on the previous frame; it starts at 0, so particles already present
		// on the first frame count as new.
		int previousOilDropCount = 0;
		Observable.EveryUpdate().Subscribe (_ => 
			{
				// Each frame whose count exceeds the last one schedules its own delayed dripping
				// sound, so growth over consecutive frames gives several sounds; a falling count
				// only updates the baseline.
				if(ParticleSystem.particleCount > previousOilDropCount)
				{
					Observable.Timer(StaticVariables.TS_0_75).Subscribe (l => 
						{
							EventSystem.Publish(new AudioEvent()
								{
									EventName = "grill/skewerDripping",
									Options = new AudioOptions
									{
										PlayType = PlayType.Play
									}
								});
						}).AddTo(Disposer);
				}

				previousOilDropCount = ParticleSystem.particleCount;
			}).AddTo(Disposer);
	}

	public override void OnDisable()
	{
		base.OnDisable ();
	}
}
