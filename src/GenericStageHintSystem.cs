/*
 * Turns hint visibility on and off by publishing EnablerPreferenceChangedEvent with either the two
 * disabler preferences or the enabler of the hint matched to the current progression. Each idle
 * progression hides the current hint, picks the first matching entry of Hints, shows it, and arms
 * a mouse watcher and a slice watcher that hide it while the button is held or a slice is
 * unfinished. The fields busy, hintsDisabled and hintPreference are shared by these watchers and
 * carry over between progressions. Open-kitchen hints that start hinting, a recipe restart or a
 * stage toggle switching on also hide hints.
 */
using UnityEngine;
using UnityEngine.UI;
using AlphaECS;
using System;
using System.Linq;
using System.Collections.Generic;
using Zenject;
using UniRx;
using AlphaECS.Unity;
using UnityEngine.EventSystems;
using SubjectNerd.Utilities;

public class GenericStageHintSystem : SystemBehaviour
{
	[Inject]
	StreamSystem StreamSystem;
	public HintPreference RequiredHintDisablerPreference;
	public HintPreference OptionalHintDisablerPreference;
	[Reorderable]
	public List<HintPreference> Hints = new List<HintPreference> ();
	HintPreference hintPreference;

	IDisposable pointerDisposer;
	IDisposable sliceDisposer;
	bool hintsDisabled;
	bool busy;

	IGroup stagePanels;
	IGroup OpenKitchenHints;

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);
		// Placeholder so the field is not null before the first idle progression; each such
		// progression replaces it with a match from Hints or with null.
		hintPreference = (HintPreference)ScriptableObject.CreateInstance (typeof(HintPreference));
		stagePanels = CreateGroup (typeof (StagePanelComponent), typeof (StageToggle));
		OpenKitchenHints = CreateGroup (typeof(OpenKitchenHintComponent), typeof(Animator));
	}

	public override void OnEnable ()
	{
		base.OnEnable ();
		// SelectMany merges the IsHinting property of every hint entity added to the group, so a
		// change on any one of them triggers the check below.
		IObservable<bool> anyHinting = OpenKitchenHints.OnAdd ().SelectMany (e => e.GetComponent<OpenKitchenHintComponent>().IsHinting);
		anyHinting.Subscribe (_ => {
			// The emitted value may be false, so every hint is checked and hints are hidden only
			// if at least one is hinting.
			if (OpenKitchenHints.Entities.Select(e => e.GetComponent<OpenKitchenHintComponent>()).Any(hint => hint.IsHinting.Value)) {
				DisableHints();
			}
		}).AddTo (Disposer);

		StreamSystem.RecipeRestartedAndFaded
			.Where(e => e != null)
			.Subscribe (_ => {
				DisableHints();
			}).AddTo(Disposer);

		// ThrottleFrame(1) keeps only the last of several progressions that arrive in a burst, and
		// DelayFrame(1) then handles it one frame later.
		StreamSystem.ProgressionStream
		.Where(sne => sne.CameraState == CameraState.Idle)
		.ThrottleFrame(1)
		.DelayFrame(1)
		.Subscribe(sne => {

			// The old mouse watcher is stopped here; if no entry matches, none is created again,
			// so mouse input is ignored until a later match.
			if (pointerDisposer != null) {
				pointerDisposer.Dispose ();
			}
			// Both disablers are published before matching, so the previous hint is hidden even
			// when nothing matches.
			EventSystem.Publish(new EnablerPreferenceChangedEvent(RequiredHintDisablerPreference.Hint.EnablerPreference));
			EventSystem.Publish(new EnablerPreferenceChangedEvent(OptionalHintDisablerPreference.Hint.EnablerPreference));
			// The first match wins and Any acts as a wildcard, so order in Hints matters: an entry
			// with Stage1 and Any for all other fields, listed before a more specific Stage1
			// entry, hides that entry.
			hintPreference = Hints
			.FirstOrDefault (preference => (preference.Hint.Recipe == sne.RecipeName || preference.Hint.Recipe == RecipeType.Any) &&
			(preference.Hint.Stage == sne.State.Stage || preference.Hint.Stage == Stage.Any) &&
			(preference.Hint.Step == sne.State.Step || preference.Hint.Step == Step.Any) &&
			(preference.Hint.Target == sne.CameraTargetTag || preference.Hint.Target == CameraTargetTag.Any));

			if (hintPreference != null && hintPreference.Hint.EnablerPreference != null) {
				EventSystem.Publish( new EnablerPreferenceChangedEvent( hintPreference.Hint.EnablerPreference ) );
				
				// This subscription is stopped on the next progression; it is also added to
				// Disposer, which holds it until the system is disabled.
				pointerDisposer = Observable.EveryUpdate ().Where (_ => !busy).Subscribe (_ => {
					// hintsDisabled stops the events from repeating on every frame while the
					// button is held, and the !busy filter keeps a release from showing the hint
					// during a slice. Because DisableHints also sets the flag, the first release
					// after it shows the hint with no press event before it.
					if (Input.GetMouseButtonDown (0) && !hintsDisabled) {
						EventSystem.Publish (new EnablerPreferenceChangedEvent (RequiredHintDisablerPreference.Hint.EnablerPreference));
						EventSystem.Publish (new EnablerPreferenceChangedEvent (OptionalHintDisablerPreference.Hint.EnablerPreference));
						hintsDisabled = true;
					} else if (Input.GetMouseButtonUp (0) && hintsDisabled) {
						EventSystem.Publish (new EnablerPreferenceChangedEvent (hintPreference.Hint.EnablerPreference));
						hintsDisabled = false;
					}
				}).AddTo(Disposer);

				// Subscribed again on every matching progression; the previous listener is disposed
				// first, so only one is active.
				if (sliceDisposer != null) {
					sliceDisposer.Dispose ();
				}
				sliceDisposer = EventSystem.OnEvent<SliceProgressEvent>().Where(_ => hintPreference != null).Subscribe(e => {
					// A progress of 0.3 hides hints and sets busy, later values below 1 are
					// ignored, and 1.0 shows the hint again and clears busy.
					if (e.Progress < 1f && !busy) {
						EventSystem.Publish (new EnablerPreferenceChangedEvent (RequiredHintDisablerPreference.Hint.EnablerPreference));
						EventSystem.Publish (new EnablerPreferenceChangedEvent (OptionalHintDisablerPreference.Hint.EnablerPreference));
						busy = true;
					} else if(e.Progress >= 1f && busy) {
						EventSystem.Publish( new EnablerPreferenceChangedEvent( hintPreference.Hint.EnablerPreference ) );
						busy = false;
					}
				}).AddTo(Disposer);
			}
		}).AddTo(Disposer);

		// When a panel's toggle turns on, the pointer watcher stops and only the required disabler
		// is published, one frame later. The subscription ends when either the panel's Disposer or
		// this system's Disposer is disposed.
		stagePanels.OnAdd ().Subscribe (stc => {
			var panel = stc.GetComponent<StagePanelComponent>();
			var toggle = stc.GetComponent<StageToggle>();
			toggle.isOn
				  .DistinctUntilChanged()
				  .Where(io => io)
				  .DelayFrame(1)
				  .Subscribe(io => {
					if (pointerDisposer != null) {
						pointerDisposer.Dispose ();
					}
					EventSystem.Publish(new EnablerPreferenceChangedEvent(RequiredHintDisablerPreference.Hint.EnablerPreference));
				})
				.AddTo(panel.Disposer)
				.AddTo(Disposer);
		}).AddTo (Disposer);
	}

	/// <summary>
	/// Used by the hinting and recipe-restart handlers. The watcher stays off until the next
	/// matching progression creates a new one.
	/// </summary>
	void DisableHints()
	{
		if (pointerDisposer != null) {
			pointerDisposer.Dispose ();
		}
		EventSystem.Publish(new EnablerPreferenceChangedEvent(RequiredHintDisablerPreference.Hint.EnablerPreference));
		EventSystem.Publish(new EnablerPreferenceChangedEvent(OptionalHintDisablerPreference.Hint.EnablerPreference));
		hintsDisabled = true;
	}
}
