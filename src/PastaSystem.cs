/*
 * Moves one pasta object through its cooking states as the pasta recipe progresses. A start of any
 * named recipe destroys the view object of every existing pasta entity. Each pasta progression
 * event maps its step and stage to a PastaState on one shared PastaComponent field. The
 * Step1/Stage1 event finds or builds that component, and later events only reuse it. The same
 * event links a stove user to a boil-type heater, and Step4 leads to a cache removal and the
 * object's destruction.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

     public class PastaSystem : SystemBehaviour {
 		private IGroup PastaEntities;
        private IGroup StoveUserGroup;
        private IGroup HeaterGroup;

        public GameObject PastaPrefab;
		public GameObject PastaSaucePrefab;
        [Inject] private StageNavigationEntities StageNavigationEntities { get; set; }
        [Inject] public StageToggleEntities StageToggleEntities { get; set; }
        [Inject] private StreamSystem StreamSystem { get; set; }

        private StageNavigationComponent PastaRecipe;

        /// <summary>
        /// Set by the Step1/Stage1 event and read by every other branch, so those events need that
        /// one to have run first.
        /// </summary>
        private PastaComponent PastaComponent;

        public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
 			base.Initialize(eventSystem, poolManager, groupFactory);

            PastaEntities = CreateGroup(typeof(PastaComponent));
            StoveUserGroup = CreateGroup(typeof(StoveUserComponent));
            HeaterGroup = CreateGroup(typeof(HeaterComponent));
        }

        public override void OnEnable () {
            base.OnEnable ();
            StreamSystem.RecipeStartedAndFaded.Where(entity => entity != null).Subscribe(entity => {
                var recipeTag = entity.GetComponent<RecipeTagComponent>();
                if (recipeTag.RecipeName != RecipeType.None) {
                    foreach (var view in PastaEntities.Entities.Select(e => e.GetComponent<ViewComponent>())) {
                        // Only the first transform's GameObject is destroyed; entities with no
                        // view or a missing first transform are passed over.
                        if (view != null && view.Transforms[0] != null) {
                            UnityEngine.Object.Destroy(view.Transforms[0].gameObject);
                        }
                    }
                }
            }).AddTo(Disposer);

            StreamSystem.ProgressionStream.Where(e => e.RecipeName == RecipeType.Pasta).Subscribe(evt => {
                var state = evt.State;
                if (state.Step == Step.Step1 && state.Stage == Stage.Stage1) {
					// Reuses the first pasta entity already in the group; a new pasta with a sauce
					// child is built only when none exists.
					PastaComponent = PastaEntities.Entities.Select(p => p.GetComponent<PastaComponent>()).FirstOrDefault();
					if (PastaComponent == null && state.Step != Step.None && state.Step != Step.Step4) {
						PastaComponent = PrefabFactory.Instantiate(PastaPrefab, transform, true).GetComponent<PastaComponent>();
                        PastaComponent.Sauce = PrefabFactory.Instantiate(PastaSaucePrefab, PastaComponent.transform, true).GetComponent<PastaSauceComponent>();
                        PastaComponent.State.Value = PastaState.Raw;
                    }
                    // Reset to Raw in both cases, so a reused pasta starts over.
                    PastaComponent.State.Value = PastaState.Raw;

                    // cancel is assigned only after Subscribe returns, so a boil match during
                    // subscription sees null and the null-conditional dispose skips it.
                    IDisposable cancel = null;
                    // CombineLatest fires once each group has emitted an add, then again on every
                    // later add on either side, pairing the latest stove user with the latest
                    // heater.
                    cancel = Observable
                        .CombineLatest(
                            StoveUserGroup.OnAdd(),
                            HeaterGroup.OnAdd(),
                            (stoveUserEntity, heaterEntity) => {
                                if (stoveUserEntity == null || heaterEntity == null) {
                                    return false;
                                }
                                var stoveUser = stoveUserEntity.GetComponent<StoveUserComponent>();
                                var heater = heaterEntity.GetComponent<HeaterComponent>();
                                if (stoveUser == null || heater == null) {
                                    return false;
                                }
                                // Only a boil-type heater is attached, and the first such pair
                                // ends the pairing; other heat types leave it listening.
                                if (heater.HeatType.Value == HeatType.Boil) {
                                    stoveUser.CurrentHeater.Value = heater;

                                    cancel?.Dispose();
                                }
                                return true;
                            })
                        .Subscribe()
                        .AddTo(Disposer);
				} else if (state.Step == Step.Step1 && state.Stage == Stage.Stage2) {
					PastaComponent.State.Value = PastaState.AddedPastas;
				} else if (state.Step == Step.Step1 && state.Stage == Stage.Stage3) {
					PastaComponent.State.Value = PastaState.GoToDrainer;
				} else if (state.Step == Step.Step3 && state.Stage == Stage.Stage1) {
					PastaComponent.State.Value = PastaState.MoveToPlate;
				} else if (state.Step == Step.Step3 && state.Stage == Stage.Stage2) {
					PastaComponent.State.Value = PastaState.WaitForSauces;
				} else if (state.Step == Step.Step3 && state.Stage == Stage.Stage3) {
					PastaComponent.State.Value = PastaState.AddedSauces;
                    // When the plate's absorb toggle is not found, neither event is published.
                    var bowl = StageToggleEntities.GetStageToggle("Plate/Container/Absorb");
                    if (bowl != null) {
                        var absorb = bowl.GetComponent<AbsorbComponent>();
                        // The containment check goes out first, then the removal event with
                        // ToArray snapshots of the outside and inside items.
                        EventSystem.Publish(new CheckInContainerEvent());
                        EventSystem.Publish(new WillRemoveEvent(absorb.OutsideItems.ToArray(), absorb.Items.ToArray()));
                    }
				} else if (state.Step == Step.Step4 ){
					PastaComponent.State.Value = PastaState.AddedCondiments;
                    // This one-shot timer is tied to Disposer, so disposing it within five seconds
                    // cancels the publish.
                    Observable
                        .Timer(TimeSpan.FromSeconds(5))
                        .Subscribe(_ => {
                            EventSystem.Publish(new RemoveCacheEvent());
                        }).AddTo(Disposer);
				}

				// Runs after every pasta progression event: when the pasta is disabled while in
				// AddedCondiments, its GameObject is destroyed one frame later, outside the
				// disable callback.
				PastaComponent.OnDisableAsObservable ()
                    .Where(_ => PastaComponent.State.Value == PastaState.AddedCondiments)
                    .TakeWhile(_ => PastaComponent != null)
                    .DelayFrame(1)
                    .Subscribe(_ => {
						 UnityEngine.Object.Destroy(PastaComponent.gameObject);
					})
					.AddTo(Disposer);
			}).AddTo(Disposer);
        }
	}
