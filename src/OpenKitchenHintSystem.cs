/*
 * Plays open-kitchen hint animations for Stage1 Step2 when the camera is on the table. HintsTable
 * maps each hint tag to its Animator and follows the hint entity group. Every progression stops
 * the hint cycle and plays the Disabling state on active hint animators. On Stage1 Step2 at the
 * table, the hints to show depend on how full the inventory is and whether any ingredient was
 * heated or sliced, and tags already visited are removed. TryCycleHints then shows the remaining
 * hints one at a time, and sets IsHinting on the matching entity, which GenericStageHintSystem
 * reacts to.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;
using AlphaECS;
using AlphaECS.Unity;
using System.Linq;
using System;

public class OpenKitchenHintSystem : SystemBehaviour 
{
	[Inject]
	StreamSystem StreamSystem;
	[Inject]
	InventoryEntities InventoryEntities;
	Group OpenKitchenHints;
	IGroup Slicables;
	IGroup Heatables;
	IDisposable HintsCycle;

	Dictionary<CameraTargetTag, Animator> HintsTable = new Dictionary<CameraTargetTag, Animator>();
	[SerializeField]
	List<CameraTargetTag> ClearedHints = new List<CameraTargetTag>();
	[SerializeField]
	List<CameraTargetTag> HintsToPlay = new List<CameraTargetTag>();

	const string ZenleTixAnimatorName = "Panda";

	public override void Initialize (IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize (eventSystem, poolManager, groupFactory);

		OpenKitchenHints = CreateGroup (typeof(OpenKitchenHintComponent), typeof(Animator));
		Slicables = CreateGroup (typeof(SliceComponent), typeof(VolumeComponent));
		Heatables = CreateGroup (typeof(HeatableComponent));
	}

	public override void OnEnable ()
	{
		base.OnEnable ();

		OpenKitchenHints.OnAdd ().Subscribe (entity => {
			// Dictionary.Add throws if a second hint entity has the same tag.
			HintsTable.Add(entity.GetComponent<OpenKitchenHintComponent>().Tag, entity.GetComponent<Animator>());
		}).AddTo (Disposer);

		OpenKitchenHints.OnPreRemove ().Subscribe (entity => {
			// Removes the entry keyed by this entity's own hint tag.
			HintsTable.Remove(entity.GetComponent<OpenKitchenHintComponent>().Tag);
		}).AddTo (Disposer);

		StreamSystem.ProgressionStream.Subscribe (evt => {
			var target = evt.CameraTarget;
			// Returning to the table clears the record of visited targets.
			if(target.Type == CameraTargetTag.Table) {
				ClearedHints.Clear();
			}
			// A target counts as visited only when it is not the Fridge and the step is not Step1.
			// For example, viewing Recipe on Step2 stops the Recipe hint from showing later at the
			// table.
			if(!ClearedHints.Contains(target.Type) && target.Type != CameraTargetTag.Fridge && evt.State.Step != Step.Step1)
				ClearedHints.Add(target.Type);

			if(HintsCycle != null)
				HintsCycle.Dispose();

			HintsToPlay.Clear();

			foreach(var hintAnimator in HintsTable.Values) {
				// The HasState check and the active check keep Play off animators that lack the
				// state or are switched off.
				if(hintAnimator != null && hintAnimator.gameObject.activeSelf && hintAnimator.HasState (OpenKitchenHintLayerInts.HintLayer, OpenKitchenHintStates.Disabling))
					hintAnimator.Play(OpenKitchenHintStates.Disabling, OpenKitchenHintLayerInts.HintLayer);
			}

			// Other stages and steps only stop the hints above.
			if(evt.State.Step != Step.Step2 || evt.State.Stage != Stage.Stage1)
				return;

			if(target.Type == CameraTargetTag.Table) {
				var emptySpaces = InventoryEntities.Entities.Where(e => e.GetComponent<InventoryComponent>().ItemPrefab.Value == null);
				// With no inventory entities at all, both counts are 0, so only the Fridge hint is
				// chosen.
				if(emptySpaces.Count() == InventoryEntities.Entities.Count) {
					HintsToPlay.Add(CameraTargetTag.Fridge);
				}
				else if(emptySpaces.Count() > 0) {
					HintsToPlay.AddRange(HintsTable.Keys.ToList());
				}
				else if(emptySpaces.Count() == 0) {
					HintsToPlay.AddRange(HintsTable.Keys.ToList());
					if(HintsTable.ContainsKey (CameraTargetTag.Fridge)) {
						HintsTable[CameraTargetTag.Fridge].Play(OpenKitchenHintStates.Disabling);
						HintsToPlay.Remove(CameraTargetTag.Fridge);
					}
				}

				var heatedIngredients = Heatables.Entities.Where(e => e.GetComponent<HeatableComponent>().CookedPercent.Value > 0);
				var slicedIngredients = Slicables.Entities.Where(e => e.GetComponent<SliceComponent>().Volume.Value != e.GetComponent<SliceComponent>().StartingVolume);
				// Recipe is shown only once some ingredient has been cooked above 0 percent or has
				// a volume that differs from its starting volume.
				if(heatedIngredients.Count() <= 0 && slicedIngredients.Count() <= 0) {
					HintsToPlay.Remove(CameraTargetTag.Recipe);
				}

				HintsToPlay.RemoveAllFrom(ClearedHints);
				TryCycleHints();
			}
			else if(HintsTable.ContainsKey (CameraTargetTag.Fridge)) {
				HintsTable[CameraTargetTag.Fridge].Play(OpenKitchenHintStates.Disabling);
			}
		}).AddTo (Disposer);
	}

	void TryCycleHints()
	{
		// The first hint shows after 5 seconds, then a new one every 5 seconds, until the next
		// progression disposes HintsCycle.
		var initialDelay = TimeSpan.FromSeconds(5f);
		var spacing = TimeSpan.FromSeconds(5f);
		var hintTags = HintsToPlay.ToList();
		HintsCycle = Observable.Timer(initialDelay, spacing).Subscribe(_ => {
			foreach(var anim in HintsTable.Values) {
				anim.Play (OpenKitchenHintStates.Disabling);
				// Animators whose name contains the constant stay enabled; all the others are
				// switched off after Disabling is played.
				if(!anim.name.Contains(ZenleTixAnimatorName))
					anim.enabled = false;
			}
			
			// hintTags is drawn from without replacement and refilled from HintsToPlay once empty,
			// so each tag shows once per round. For example, [Fridge, Recipe] shows both in random
			// order, then starts again.
			if(hintTags.Count <= 0) {
				hintTags = HintsToPlay.ToList();
			}
			if(hintTags.Count <= 0)
				return;
			var index = UnityEngine.Random.Range(0, hintTags.Count);
			var randomTargetTag = hintTags[index];

			foreach(var hint in OpenKitchenHints.Entities) {
				var hintComp = hint.GetComponent<OpenKitchenHintComponent>();
				// Exactly the chosen tag's entity gets IsHinting true and all others get false.
				hintComp.IsHinting.Value = hintComp.Tag == randomTargetTag;
			}

			HintsTable[randomTargetTag].enabled = true;
			HintsTable[randomTargetTag].Play(OpenKitchenHintStates.Enabling);
			hintTags.RemoveAt(index);
		}).AddTo (Disposer);
	}
}
