/*
 * Turns oven game events into AudioEvents and drives the Fabric oven level parameter. An audio
 * prefab is instantiated while the camera targets the oven and destroyed when it moves away.
 * Locals captured by the subscriptions carry state between them: the progression station gates
 * removal sounds, the last tool type picks placement sounds, and the previous button intensity
 * decides whether the level sound must be started first. Each oven absorber gets its own add and
 * remove subscriptions, disposed with either this system or the absorber.
 */
using System.Linq;
using AlphaECS.Unity;
using Fabric;
using UniRx;
using UnityEngine;
using Zenject;

public class OvenAudioSystem : SystemBehaviour
{
	[SerializeField]
	private GameObject AudioPrefab;
    private GameObject AudioInstance;
	/// <summary>
	/// The level sound's event name is also the target of SetParameter, so both calls address the
	/// same Fabric event.
	/// </summary>
	private const string ovenAudioEventName = "oven/level";
	private const string ovenAudioParameterName = "ovenLevel";

	[Inject] private OvenAbsorbers OvenAbsorbers { get; set; }
	[Inject] private StreamSystem StreamSystem { get; set; }

	/// <summary>
	/// Reads the Fabric EventManager singleton on every access instead of caching it.
	/// </summary>
	private EventManager FabricManager { get { return EventManager.Instance; } }

	public override void OnEnable()
	{
		base.OnEnable();
		// These locals belong to the subscriptions created in this call, so each OnEnable starts
		// them again at None and 0.
		CameraTargetTag currentStation = CameraTargetTag.None;
		int previousIntensity = 0;
		StreamSystem.ProgressionStream
			.Subscribe(s =>
			{
				currentStation = s.CameraTargetTag;
			})
			.AddTo(Disposer);
		
		StreamSystem.CameraStream
			.Subscribe(cc =>
			{
				if (cc.CameraTarget.Value.Type == CameraTargetTag.Oven)
				{
				    // The null checks keep at most one instance. Repeated oven camera values don't
				    // stack prefabs, and leaving the oven with none present does nothing.
				    if (AudioInstance == null) {
					    AudioInstance = Instantiate(AudioPrefab, transform);
					}
				}
				else
				{
					if (AudioInstance != null) {
						Destroy(AudioInstance);
						AudioInstance = null;
					}
				}
			})
			.AddTo(Disposer);
		
		// Last tool reported by OvenToolChangedEvent. While it is None, ingredient placement plays
		// no sound.
		OvenToolType currentToolType = OvenToolType.None;

		EventSystem.OnEvent<OvenOpenedEvent>().Subscribe(evt =>
		                                            {
			                                            EventSystem.Publish(new AudioEvent
			                                            {
				                                            EventName = "oven/open",
				                                            Options = new AudioOptions
				                                            {
					                                            PlayType = PlayType.Play
				                                            }
			                                            });
		                                            }).AddTo(Disposer);
		
		EventSystem.OnEvent<OvenClosedEvent>().Subscribe(evt =>
		                                            {
			                                            EventSystem.Publish(new AudioEvent
			                                            {
				                                            EventName = "oven/close",
				                                            Options = new AudioOptions
				                                            {
					                                            PlayType = PlayType.Play
				                                            }
			                                            });
		                                            }).AddTo(Disposer);
		
		// The tool's AsString value selects the change sound, and the type is stored for later
		// placement sounds.
		EventSystem.OnEvent<OvenToolChangedEvent>().Subscribe(otc =>
		                                            {
			                                            EventSystem.Publish(new AudioEvent
			                                            {
				                                            EventName = $"oven/tools/change/{otc.Type.AsString()}",
				                                            Options = new AudioOptions
				                                            {
					                                            PlayType = PlayType.Play
				                                            }
			                                            });
			                                            
			                                            currentToolType = otc.Type;
		                                            }).AddTo(Disposer);

		EventSystem.OnEvent<OvenButtonClickedEvent>().Subscribe(evt =>
		                                                  {
			                                                  EventSystem.Publish(new AudioEvent
			                                                  {
				                                                  EventName = "oven/button",
				                                                  Options = new AudioOptions
				                                                  {
					                                                  PlayType = PlayType.Play
				                                                  }
			                                                  });
			                                                  
			                                                  // The level sound is started only when the last
			                                                  // recorded intensity was 0; otherwise only its
			                                                  // parameter changes. Example: clicks of 2, 3, 0, 1
			                                                  // play the sound at 2, only set 3 and 0, then play
			                                                  // again at 1.
			                                                  if(previousIntensity == 0)
			                                                  {
				                                                  EventSystem.Publish(new AudioEvent
				                                                  {
					                                                  EventName = ovenAudioEventName,
					                                                  Options = new AudioOptions
					                                                  {
						                                                  PlayType = PlayType.Play
					                                                  }
				                                                  });
			                                                  }
			                                                  
			                                                  FabricManager.SetParameter(ovenAudioEventName, ovenAudioParameterName,
				                                                  evt.Intensity);
			                                                  previousIntensity = evt.Intensity;
		                                                  }).AddTo(Disposer);
		
		EventSystem.OnEvent<OvenHeatingStarted>().Subscribe(evt =>
		                                                  {
			                                                  EventSystem.Publish(new AudioEvent
			                                                  {
				                                                  EventName = "oven/start",
				                                                  Options = new AudioOptions
				                                                  {
					                                                  PlayType = PlayType.Play
				                                                  }
			                                                  });
		                                                  }).AddTo(Disposer);
		
		EventSystem.OnEvent<OvenHeatingCompleted>().Subscribe(evt =>
		                                                  {
			                                                  EventSystem.Publish(new AudioEvent
			                                                  {
				                                                  EventName = "oven/endBell",
				                                                  Options = new AudioOptions
				                                                  {
					                                                  PlayType = PlayType.Play
				                                                  }
			                                                  });
			                                                  
			                                                  // Stops the oven/start sound that was played when
			                                                  // heating began.
			                                                  EventSystem.Publish(new AudioEvent
			                                                  {
				                                                  EventName = "oven/start",
				                                                  Options = new AudioOptions
				                                                  {
					                                                  PlayType = PlayType.Stop
				                                                  }
			                                                  });
		                                                  }).AddTo(Disposer);
		
		OvenAbsorbers.OnAdd()
		             .Subscribe(a =>
		                        {
			                        var absorber = a.GetComponent<AbsorbComponent>();

			                        // Placement sounds wait until a tool has been chosen, and the
			                        // current tool's name picks the variant.
			                        absorber.Items.ObserveAdd()
			                                .Where(_ => currentToolType != OvenToolType.None)
			                                .Subscribe(_ =>
			                                           {
				                                           EventSystem.Publish(new AudioEvent
				                                           {
					                                           EventName = $"oven/ingredientsPlacement/{currentToolType.AsString()}",
					                                           Options = new AudioOptions
					                                           {
						                                           PlayType = PlayType.Play
					                                           }
				                                           });
			                                           })
			                                .AddTo(Disposer)
			                                .AddTo(absorber.Disposer);
			                        
			                        // Taking an item out plays the inventory sound only while the
			                        // progression station is the oven.
			                        absorber.Items.ObserveRemove()
			                                .Where(_ => currentStation == CameraTargetTag.Oven)
			                                .Subscribe(_ =>
			                                           {
				                                           EventSystem.Publish(new AudioEvent
				                                           {
					                                           EventName = "oven/ingredientsPlacement/Inventory",
					                                           Options = new AudioOptions
					                                           {
						                                           PlayType = PlayType.Play
					                                           }
				                                           });
			                                           })
			                                .AddTo(Disposer)
			                                .AddTo(absorber.Disposer);
		                        })
		             .AddTo(Disposer);
	}
}
