/*
 * Shows a swipe or tap hint over the piece to cut, based on the knife type picked while the camera
 * is on the Slice target. Hints are shown and hidden by publishing EnablerPreferenceChangedEvent
 * with one of four serialized preferences. Each knife type change first hides both hints, and a
 * slice completing hides them too. The knife-type handler then picks the largest cuttable entity,
 * or waits for one to be added, and calls TriggerHint. TriggerHint moves the hint's RectTransform
 * over that entity and publishes the matching "enabled" preference.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class CuttingBoardHintSystem : SystemBehaviour
{
	[Inject]
	private StreamSystem StreamSystem;

	/// <summary>
	/// Each hint has an enabled and a disabled preference. Only the event publishing them is shown
	/// here; showing and hiding are left to its handlers.
	/// </summary>
	public EnablerPreferenceReactiveProperty KnifeSwipeHintEnabled;
	public EnablerPreferenceReactiveProperty KnifeSwipeHintDisabled;
	public EnablerPreferenceReactiveProperty KnifeTapHintEnabled;
	public EnablerPreferenceReactiveProperty KnifeTapHintDisabled;

	public Canvas HintsCanvas;
	public RectTransform KnifeSwipeHint;
	public RectTransform KnifeTapHint;
	/// <summary>
	/// Added to the target's position, placing the hint 0.05 units up and 0.05 units toward
	/// negative z.
	/// </summary>
	public Vector3 Offset = new Vector3(0.0f, 0.05f, -0.05f);

	private IGroup Knives;
	private IGroup Slicables;

	/// <summary>
	/// Holds the pending wait for a cuttable entity. It is disposed on the next knife type change,
	/// so a stale wait cannot show a hint for a knife that has been put down.
	/// </summary>
	private IDisposable WaitForSlicable;

    private CameraComponent CameraComponent;
    /// <summary>
    /// Flips on every Slicer or Grater hint, so these tools alternate between swipe and tap hints.
    /// </summary>
    private Boolean SlicerGraterHintIsSwipe = false;

    /// <summary>
    /// A piece counts as cuttable while its volume is at least its minSize and its GameObject is
    /// active in the hierarchy.
    /// </summary>
    private Predicate<SliceComponent> IsCuttable = sc =>
        sc.Volume.Value >= sc.minSize &&
        sc.gameObject.activeInHierarchy;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		Knives = CreateGroup(typeof(KnifeComponent), typeof(StageToggle));

		Slicables = CreateGroup(typeof(SliceComponent), typeof(ViewComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Turn off all hints when the system is enabled
		EventSystem.Publish(new EnablerPreferenceChangedEvent(KnifeSwipeHintDisabled));
		EventSystem.Publish(new EnablerPreferenceChangedEvent(KnifeTapHintDisabled));

        // The knife handler dereferences CameraComponent, so CameraReady must emit before any
        // knife type other than None arrives.
        StreamSystem.CameraReady.Subscribe(entity => {
            CameraComponent = entity.GetComponent<CameraComponent>();
        }).AddTo(Disposer);

        Knives.OnAdd()
            .Subscribe(entity => {
                KnifeComponent knifeComponent = entity.GetComponent<KnifeComponent>();

			    // ThrottleFrame(1) reduces several type changes within a frame to the last one, so
			    // the hint is recomputed once.
			    knifeComponent.Type
				    .DistinctUntilChanged()
				    .ThrottleFrame(1)
				    .Subscribe(knifeType => {
					    if (WaitForSlicable != null) {
						    WaitForSlicable.Dispose();
					    }

					    // Turn off the hint when the knife has not been picked up
					    // or when the camera has not focused on a Slice Target
					    EventSystem.Publish(new EnablerPreferenceChangedEvent(KnifeSwipeHintDisabled));
					    EventSystem.Publish(new EnablerPreferenceChangedEvent(KnifeTapHintDisabled));

                        if (knifeType == KnifeType.None) {
						    return;
					    }
                        if (CameraComponent.CameraTarget.Value.Type != CameraTargetTag.Slice) {
                            return;
                        }

					    // Picks the largest cuttable piece. For example, volumes 2, 6 and 9 with
					    // minSize 4 select the 9.
					    SliceComponent targetSlicable = Slicables.Entities
						    .Select(e => e.GetComponent<SliceComponent>())
						    .Where(sc => IsCuttable(sc))
						    .OrderByDescending(sc => sc.Volume.Value)
						    .FirstOrDefault();
					    
					    // No entities available to slice
					    if (targetSlicable == null) {
						    // FirstOrDefault completes after the first cuttable entity added, so
						    // the wait shows at most one hint. It uses the knifeType captured when
						    // the wait began.
						    WaitForSlicable = Slicables.OnAdd()
							    .Where(e => IsCuttable(e.GetComponent<SliceComponent>()))
							    .FirstOrDefault()
							    .Subscribe(e => {
								    targetSlicable = e.GetComponent<SliceComponent>();
								    TriggerHint(knifeType, targetSlicable);
							    })
							    .AddTo(Disposer)
							    .AddTo(knifeComponent.Disposer);

					    } else {
						    TriggerHint(knifeType, targetSlicable);
					    }
				    })
				    .AddTo(Disposer)
				    .AddTo(knifeComponent.Disposer);
			})
            .AddTo(Disposer);

		// Hides both hints after a slice. A hint appears again only on the next knife type change
		// or through a pending wait.
		EventSystem.OnEvent<SliceCompletedEvent>()
			.Subscribe(_ => {
				// Turn off the hint on slice complete
				EventSystem.Publish(new EnablerPreferenceChangedEvent(KnifeSwipeHintDisabled));
				EventSystem.Publish(new EnablerPreferenceChangedEvent(KnifeTapHintDisabled));
			})
			.AddTo(Disposer);
	}

	/// <summary>
	/// Maps the knife type to a hint. Chef's knife and bread knife get swipe, cleaver gets tap, and
	/// slicer and grater alternate. Any other type publishes nothing.
	/// </summary>
	private void TriggerHint(KnifeType knifeType, SliceComponent targetSlicable)
	{
        RectTransform targethint = null;
        EnablerPreferenceChangedEvent hintEvent = null;

        if (knifeType == KnifeType.ChefsKnife || knifeType == KnifeType.BreadKnife || knifeType == KnifeType.None) {
            targethint = KnifeSwipeHint;
            hintEvent = new EnablerPreferenceChangedEvent(KnifeSwipeHintEnabled);
        } else if (knifeType == KnifeType.Cleaver) {
            targethint = KnifeTapHint;
            hintEvent = new EnablerPreferenceChangedEvent(KnifeTapHintEnabled);
        } else if (knifeType == KnifeType.Slicer || knifeType == KnifeType.Grater) {
            // The toggle is shared by slicer and grater and survives knife changes. Calls for
            // either tool go swipe, tap, swipe, and so on.
            if (!SlicerGraterHintIsSwipe) {
                targethint = KnifeSwipeHint;
                hintEvent = new EnablerPreferenceChangedEvent(KnifeSwipeHintEnabled);
            } else if (SlicerGraterHintIsSwipe) {
                targethint = KnifeTapHint;
                hintEvent = new EnablerPreferenceChangedEvent(KnifeTapHintEnabled);
            }
            SlicerGraterHintIsSwipe = !SlicerGraterHintIsSwipe;
        }

		if (targethint == null) {
			return;
		}

		Renderer renderer = targetSlicable.GetComponent<Renderer>();
		// Uses the renderer's world-bounds center when there is one, so the hint sits over the
		// middle of the mesh. Otherwise it uses the transform's pivot.
		Vector3 position = (renderer != null) ? renderer.bounds.center + Offset : targetSlicable.transform.position + Offset;
		targethint.transform.position = position;
		EventSystem.Publish(hintEvent);
	}
}
