/*
 * The system shows and hides the stove and oven button hints by publishing preference events. It
 * decides from shared local state that its event handlers update: the camera's current station,
 * whether heat is on, whether items are on the station, and whether the oven hint has already
 * shown this round. Heat events, items added to or removed from the stove and oven absorbers, oven
 * tool changes and the progression stream all feed that state, and the hint decisions read it.
 */
using AlphaECS;
using AlphaECS.Unity;
using DRATEREX.Deploy.Runtime;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using ModestTree;
using Zenject;

public class StoveAndOvenHintSystem : SystemBehaviour
{
	[Inject]
	private StreamSystem StreamSystem;
	[Inject]
	private StoveAbsorbers StoveAbsorbers;
	[Inject]
	private OvenAbsorbers OvenAbsorbers;

	public EnablerPreferenceReactiveProperty StoveButtonHintEnabled;
	public EnablerPreferenceReactiveProperty StoveButtonHintDisabled;
	public EnablerPreferenceReactiveProperty OvenButtonHintEnabled;
	public EnablerPreferenceReactiveProperty OvenButtonHintDisabled;

	private Stage stage;
	private RecipeType recipe;
	private Step step;
	private OvenToolType ovenTool;

	public StoveAndOvenHintSystem()
	{

	}

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// These locals are captured by every closure below, so all handlers share them. They start
		// fresh each time the system is enabled.
		CameraTargetTag currentStation = CameraTargetTag.None;
		float currentHeat = 0f;
		int currentCount = 0;
		int roundCount = 0;

		EventSystem.OnEvent<StoveHeatChangedEvent>()
		.Subscribe(s =>
		{
			// Example: heat 0 at the stove with an item present shows the hint, while heat 0.5
			// hides it. Heat 0 at the stove with nothing on it matches neither branch, so nothing
			// is published.
			if (UnityEngine.Mathf.Approximately(s.HeatStrength, 0f) && currentStation == CameraTargetTag.Stove && currentCount > 0)
			{
				EventSystem.Publish(new EnablerPreferenceChangedEvent(StoveButtonHintEnabled));
			}
			else if (!UnityEngine.Mathf.Approximately(s.HeatStrength, 0f) || currentStation == CameraTargetTag.Sink || currentStation == CameraTargetTag.Table || currentStation == CameraTargetTag.None)
			{
				EventSystem.Publish(new EnablerPreferenceChangedEvent(StoveButtonHintDisabled));
			}

			currentHeat = s.HeatStrength;
		}).AddTo(Disposer);

		// Starting the oven marks the heat as nonzero, which blocks the oven hint from reappearing
		// when items are added.
		EventSystem.OnEvent<OvenHeatingStarted>()
		.Where(_ => currentStation == CameraTargetTag.Oven)
		.Subscribe(otc =>
		{
			EventSystem.Publish(new EnablerPreferenceChangedEvent(OvenButtonHintDisabled));
			currentHeat = 1f;
		}).AddTo(Disposer);

		EventSystem.OnEvent<OvenHeatingCompleted>()
		.Where(_ => currentStation == CameraTargetTag.Oven && currentCount > 0)
		.Subscribe(otc =>
		{
			// Heat is cleared only when completion happens at the oven with items present.
			currentHeat = 0f;
		}).AddTo(Disposer);

		//listen for ingredeints being put on the appropriate station
		StoveAbsorbers.OnAdd().Subscribe(sa =>
		{
			var absorber = sa.GetComponent<AbsorbComponent>();

			// The hint shows only for the first item and only while the heat is exactly zero.
			absorber.Items.ObserveAdd()
			.Where(_ => absorber.Items.Count == 1 && currentHeat == 0f)
			.Subscribe(_ =>
			{
				EventSystem.Publish(new EnablerPreferenceChangedEvent(StoveButtonHintEnabled));
				currentCount = 1;
			}).AddTo(Disposer).AddTo(absorber.Disposer);

			absorber.Items.ObserveRemove()
			.Where(_ => absorber.Items.Count == 0)
			.Subscribe(_ =>
			{
				EventSystem.Publish(new EnablerPreferenceChangedEvent(StoveButtonHintDisabled));
				currentCount = 0;
			}).AddTo(Disposer).AddTo(absorber.Disposer);
		}).AddTo(Disposer);

		// The latest oven tool is stored in a field so the oven absorber filters below can read
		// it.
		EventSystem.OnEvent<OvenToolChangedEvent>().Select(e => e.Type).Subscribe(tool =>
		{
			ovenTool = tool;
		}).AddTo(Disposer);

		OvenAbsorbers.OnAdd().Subscribe(sa =>
		{
			var absorber = sa.GetComponent<AbsorbComponent>();

			absorber.Items.ObserveAdd()
			.Where(_ => ovenTool != OvenToolType.None && absorber.Items.Count == 1 && currentHeat == 0f && roundCount == 0)
			.Subscribe(_ =>
			{
				EventSystem.Publish(new EnablerPreferenceChangedEvent(OvenButtonHintEnabled));
				currentCount = 1;
				roundCount++;
			}).AddTo(Disposer).AddTo(absorber.Disposer);

			absorber.Items.ObserveRemove()
			.Where(_ => ovenTool != OvenToolType.None && absorber.Items.Count == 0)
			.Subscribe(_ =>
			{
				EventSystem.Publish(new EnablerPreferenceChangedEvent(OvenButtonHintDisabled));
				currentCount = 0;
			}).AddTo(Disposer).AddTo(absorber.Disposer);

		}).AddTo(Disposer);

		StreamSystem.ProgressionStream.Subscribe(sne =>
		{
			// The station is updated before the resets below, and every heat check above reads
			// this value.
			currentStation = sne.CameraTargetTag;

			// When the camera is idle with no target, the heat is cleared so the next visit to a
			// station can show a hint again.
			if (currentHeat != 0f && sne.CameraState == CameraState.Idle && sne.CameraTargetTag == CameraTargetTag.None)
			{
				currentHeat = 0f;
			}

			// Being idle at Step3 starts a new round, so the oven hint can show once more.
			if (roundCount != 0 && sne.CameraState == CameraState.Idle && sne.State.Step == Step.Step3)
			{
				roundCount = 0;
			}
		}).AddTo(Disposer);
	}
}
