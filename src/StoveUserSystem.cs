/*
 * Chooses which heater stands on the stove from pan buttons and camera moves. It keeps each
 * heater's position and heat source, and the fire particles' collision plane, in step with that
 * choice. A camera move to the overview clears the choice, and a later move to the stove picks a
 * Fry heater if none is set. Each choice of heat type is announced with CookerUnitChangedEvent,
 * and that event turns on only the matching pan's toggle.
 */
using Zenject;
using Fabric;
using AlphaECS;
using AlphaECS.Utilities;
using AlphaECS.Unity;
using System;
using UnityEngine;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using TMPro;

public class StoveUserSystem : SystemBehaviour
{
	public StoveUserComponent StoveUser;
	IGroup PanButtons;

	IGroup heatTypeAbsorbers;

	[Inject]
	StoveHeaters StoveHeaters;

	[Inject]
	StreamSystem StreamSystem { get; set; }

	public MovableTargetComponent StoveOrigin;

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);

		PanButtons = CreateGroup (typeof(SwitchPanComponent),
			typeof(DragComponent),
			typeof(StageToggle));

		heatTypeAbsorbers = CreateGroup (typeof(AbsorbComponent),
			typeof(HeatTypeComponent),
			typeof(ViewComponent));
	}

	public override void OnEnable() {
		base.OnEnable ();

		HeaterComponent previousHeater = null;

		// unset heater on overview
		this.StreamSystem.CameraTargetStream.DistinctUntilChanged()
		.Where(t => t.Type == CameraTargetTag.Overview)
		.Subscribe(_ => {
			StoveUser.CurrentHeater.Value = null;
			EventSystem.Publish<CookerUnitChangedEvent>(new CookerUnitChangedEvent(HeatType.None));

		})
		.AddTo(Disposer);

		// update ui when heater happens to active to false by player action
		StoveUser.Heaters.ForEachRun(heaterComponent => {
			// If a heater's toggle switches off while that heater is current, the heater is
			// deselected. The CurrentHeater subscription below then sends it back to StoveOrigin.
			var stageComponent = heaterComponent.GetComponent<StageToggle>();

			stageComponent.isOn.DistinctUntilChanged()
			.Subscribe(isOn => {
				if (StoveUser.CurrentHeater.Value == heaterComponent && !isOn) {
					StoveUser.CurrentHeater.Value = null;
				}
			})
			.AddTo(Disposer)
			.AddTo(heaterComponent.Disposer);
		});

		// register all pans
		PanButtons.OnAdd().Subscribe(cookerEntity => {
			var pan = cookerEntity.GetComponent<SwitchPanComponent>();

			var dragComponent = cookerEntity.GetComponent<DragComponent>();
			var toggle = cookerEntity.GetComponent<StageToggle>();

			// A pan acts on a click that is not part of a drag, on the end of a drag, or when its
			// toggle turns on.
			new IObservable<bool>[] {
				pan.OnPointerClickAsObservable()
					.Where(e => !e.dragging)
					.Select(_ => true),
				dragComponent.Dragging
					.DistinctUntilChanged()
					.Where(b => !b)
					.Select(_ => true)
			}.Merge()
			.Merge(
				new IObservable<bool>[] {
					toggle.isOn.DistinctUntilChanged()
					.Where(b => b)
					.Select(_ => true)
				}.Merge()
			)
			.Subscribe(_ => {
				// If the current heater supports the pan's type, it only switches type and
				// returns, publishing only when the type actually changes. If it does not support
				// the type, control falls through to the search below.
				if (StoveUser.CurrentHeater.Value != null) {
					var heater = StoveUser.CurrentHeater.Value;
					var supportedHeatTypes = heater.SupportedHeatTypes;
					if (heater != null && supportedHeatTypes != null) {
						previousHeater = heater;
						if (supportedHeatTypes.Contains(pan.HeatType)) {
							if (heater.HeatType.Value != pan.HeatType) {
								EventSystem.Publish<CookerUnitChangedEvent>(new CookerUnitChangedEvent(pan.HeatType));
							}
							heater.HeatType.Value = pan.HeatType;
							return;
						}
					}
				} else {
					// With nothing selected, a Fry heater is chosen and announced first. Execution
					// still continues to the search below, which can replace that choice.
					StoveUser.CurrentHeater.Value = StoveUser.Heaters.Where(heater => heater.HeatType.Value == HeatType.Fry).FirstOrDefault();

					if (previousHeater == null) {
						previousHeater = StoveUser.CurrentHeater.Value;
					}

					EventSystem.Publish(new CookerUnitChangedEvent(StoveUser.CurrentHeater.Value.HeatType.Value));
				}

				// The first heater whose SupportedHeatTypes contains the pan's type becomes
				// current with that type. For example, a Boil pan moves the selection off a heater
				// that lacks Boil.
				var selected = StoveUser.Heaters
					.Where(t => {
						var heater = t.GetComponent<HeaterComponent>();
						return heater != null && heater.SupportedHeatTypes.Contains(pan.HeatType);
					})
					.Select(x => x.GetComponent<HeaterComponent>())
					.FirstOrDefault();

				selected.HeatType.Value = pan.HeatType;
				StoveUser.CurrentHeater.Value = selected;

				EventSystem.Publish(new CookerUnitChangedEvent(pan.HeatType));
			})
			.AddTo(Disposer)
			.AddTo(pan.Disposer);

				EventSystem.OnEvent<CookerUnitChangedEvent>()
				.Subscribe(e => {
					// Handlers for all pans receive each event, so the toggles act like a radio
					// group keyed by heat type.
					toggle.IsOn = e.HeatType == pan.HeatType;
				})
				.AddTo(Disposer)
				.AddTo(toggle.Disposer)
				.AddTo(pan.Disposer);
		})
		.AddTo(Disposer);

		// Select is deferred, so each ForEachRun below reads the collision modules again from the
		// particle systems found here.
		var fireParicleCollisions = StoveUser.Stove
			.GetComponent<StoveComponent>()
			.Fire.GetComponentsInChildren<ParticleSystem>()
			.Select(p => p.collision);

		// StartWith applies the current selection once at subscription. Later emissions happen
		// only when the heater actually changes.
		StoveUser.CurrentHeater.DistinctUntilChanged().StartWith(StoveUser.CurrentHeater.Value)
		.Subscribe(currentHeater => {
			foreach (var heater in StoveUser.Heaters) {
				var movableComponent = heater.GetComponent<MovableComponent>();

				// Every heater except the current one loses its heat source and is sent to
				// StoveOrigin. The current one gets the stove as its heat source and moves to the
				// stove's CookerAnchor.
				if (heater != currentHeater) {
					// move back to start pos
					heater.HeatSource.Value = null;
					movableComponent.MovableTarget.Value = StoveOrigin;
				} else {
					// move the heater to the stove position
					heater.HeatSource.Value = StoveUser.Stove;

					var heaterAnchor = StoveUser.Stove.GetComponent<StoveComponent>().CookerAnchor;
					movableComponent.MovableTarget.Value = heaterAnchor;
				}
			}

			// update active particle collider target
			if (currentHeater == null) {
				// select default heater
				this.StreamSystem.CameraTargetStream.DistinctUntilChanged()
				.Where(t => t.Type == CameraTargetTag.Stove)
				.FirstOrDefault()
				.Subscribe(_ => {
					// This runs once, on the first stove camera target after the selection became
					// null. It rechecks the selection because a pan may have chosen a heater in
					// the meantime.
					if (StoveUser.CurrentHeater.Value == null) {
						StoveUser.CurrentHeater.Value = StoveUser.Heaters.Where(heater => heater.HeatType.Value == HeatType.Fry).FirstOrDefault();

						if (previousHeater == null) {
							previousHeater = StoveUser.CurrentHeater.Value;
						}

						EventSystem.Publish(new CookerUnitChangedEvent(StoveUser.CurrentHeater.Value.HeatType.Value));
					}
				})
				.AddTo(Disposer);

				// With no heater, collision plane 0 is cleared. Otherwise it is set to the current
				// heater's FirePlane, so fire particles collide with the pan in use.
				fireParicleCollisions.ForEachRun(c => {
					c.SetPlane(0, null);
				});
			} else {
				fireParicleCollisions.ForEachRun(c => {
					c.SetPlane(0, currentHeater.FirePlane);
				});
			}
		})
		.AddTo(Disposer)
		.AddTo(StoveUser.Disposer);
	}

	public override void OnDisable ()
	{
		// Before the base teardown, this adds a subscription that switches off the StageToggle of
		// each pan that PanButtons.OnAdd reports.
		PanButtons.OnAdd ().Subscribe (_ => {
			_.GetComponent<StageToggle>().isOn.Value = false;
		})
		.AddTo (Disposer);

		base.OnDisable ();
	}
}
